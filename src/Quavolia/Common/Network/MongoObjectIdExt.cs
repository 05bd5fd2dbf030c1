/*
 * Extension methods that read MongoObjectId values out of a JSONPropertyBag, as single values or
 * arrays, nullable or not. Each Get method calls its Try twin and discards the bool, so a missing
 * key yields null or default. A stored entry may be a string, which goes to the MongoObjectId
 * string constructor, or already a MongoObjectId. Other element types in arrays, and other values
 * in the non-nullable single reader, become null or default rather than raising a conversion
 * error.
 */
namespace Quavolia.Common.Network {
    using Quavolia.SotA.Operations;
    using System;
    using System.Collections;

    public static class MongoObjectIdExt {
        /// <summary>
        /// Passes the conversion to the bag's generic nullable lookup as a delegate; if invoked,
        /// the delegate casts a stored MongoObjectId directly and otherwise casts to string, which
        /// throws InvalidCastException for any other type.
        /// </summary>
        public static bool TryGetValueAsNullableMongoObjectId(this JSONPropertyBag Owner, string key, out MongoObjectId? ObjectId)
        {
            return Owner.TryGetValueAsNullable<MongoObjectId>(
                key,
                delegate(object v)
                {
                    if (v is MongoObjectId)
                        return (MongoObjectId)v;
                    else
                        return new MongoObjectId((string)v);
                },
                out ObjectId
            );
        }

        public static MongoObjectId? GetValueAsNullableMongoObjectId(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId? value;
            TryGetValueAsNullableMongoObjectId(Owner, key, out value);
            return value;
        }

        public static MongoObjectId?[] GetValueAsNullableMongoObjectIdArray(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId?[] value;
            TryGetValueAsNullableMongoObjectIdArray(Owner, key, out value);
            return value;
        }

        /// <summary>
        /// Returns true whenever the key exists, even when its value is not an IList; value is then
        /// null, so callers must check value and not only the result.
        /// </summary>
        public static bool TryGetValueAsNullableMongoObjectIdArray(this JSONPropertyBag Owner, string key, out MongoObjectId?[] value)
        {
            object array;
            if (Owner.TryGetValue(key, out array))
            {
                IList objList = array as IList;
                if (objList == null)
                {
                    value = null;
                }
                else
                {
                    value = new MongoObjectId?[objList.Count];
                    for (int index = 0; index < objList.Count; ++index)
                    {
                        // Per element, a string is parsed, an id is copied, and anything else,
                        // null included, becomes null; for example, a list holding an id string
                        // and the number 5 gives an id followed by null.
                        if (objList[index] is string)
                            value[index] = new MongoObjectId((string)objList[index]);
                        else if (objList[index] is MongoObjectId)
                            value[index] = (MongoObjectId)objList[index];
                        else if (objList[index] is MongoObjectId?)
                            value[index] = (MongoObjectId?)objList[index];
                        else
                            value[index] = null;
                    }
                }
                return true;
            }
            value = null;
            return false;
        }

        public static MongoObjectId GetValueAsMongoObjectId(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId value;
            TryGetValueAsMongoObjectId(Owner, key, out value);
            return value;
        }

        /// <summary>
        /// A present key whose value is neither string nor MongoObjectId still returns true but
        /// gives default(MongoObjectId), which cannot be told apart from a stored default.
        /// </summary>
        public static bool TryGetValueAsMongoObjectId(this JSONPropertyBag Owner, string key, out MongoObjectId value)
        {
            object objValue;
            if (Owner.TryGetValue(key, out objValue))
            {
                if (objValue is string)
                    value = new MongoObjectId((string)objValue);
                else if (objValue is MongoObjectId)
                    value = (MongoObjectId)objValue;
                else
                    value = default(MongoObjectId);
                return true;
            }
            value = default(MongoObjectId);
            return false;
        }

        public static MongoObjectId[] GetValueAsMongoObjectIdArray(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId[] value;
            TryGetValueAsMongoObjectIdArray(Owner, key, out value);
            return value;
        }

        /// <summary>
        /// Same shape as the nullable array reader, except unconvertible elements become
        /// default(MongoObjectId) instead of null, so a bad element cannot be distinguished in the
        /// result.
        /// </summary>
        public static bool TryGetValueAsMongoObjectIdArray(this JSONPropertyBag Owner, string key, out MongoObjectId[] value)
        {
            object array;
            if (Owner.TryGetValue(key, out array))
            {
                IList objList = array as IList;
                if (objList == null)
                {
                    value = null;
                }
                else
                {
                    value = new MongoObjectId[objList.Count];
                    for (int index = 0; index < objList.Count; ++index)
                    {
                        if (objList[index] is string)
                            value[index] = new MongoObjectId((string)objList[index]);
                        else if (objList[index] is MongoObjectId)
                            value[index] = (MongoObjectId)objList[index];
                        else
                            value[index] = default(MongoObjectId);
                    }
                }
                return true;
            }
            value = null;
            return false;
        }
    }
}
