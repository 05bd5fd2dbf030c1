/*
 * Logging contract with three levels, Debug, Error and Warn, each taking a plain message, a
 * message with an exception, or a composite format string with arguments and an optional
 * IFormatProvider.
 */
namespace Quavolia.Photon
{
    using System;

    public interface ILogger
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(IFormatProvider provider, string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);

        /// <summary>
        /// Let callers skip building a message when that level is off.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsWarnEnabled { get; }
    }
}
