namespace Quavolia.Common.Network
{
    /// <summary>
    /// Pulled from JSONObject, created since ObjectFactory does not work with interfaces, having a single deserialize 
    /// with logic is much slower at run-time and is less noise in the code if you implement the deserialize to 
    /// be a concrete implementation.
    /// </summary>
    public interface IJSONSerializeHelper
    {
        /// <summary>
        /// Returns a new concrete object for deserialization to fill, since interfaces cannot be
        /// created directly.
        /// </summary>
        object CreateJSONSerializableObject();
    }
}
