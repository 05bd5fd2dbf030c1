using System;
using UnityEngine;


namespace Quavolia.Photon
{
    /// <summary>
    /// Logger that uses the unity Debug.Log API.
    /// </summary>
    public class UnityLogger : ILogger
    {
        #region ILogger Members

        /// <summary>
        /// All three levels start enabled. Each flag is read on every call, so changing one later
        /// takes effect at once without creating a new logger.
        /// </summary>
        public UnityLogger()
        {
            IsErrorEnabled = true;
            IsWarnEnabled = IsErrorEnabled;
            IsDebugEnabled = IsWarnEnabled;
        }

        /// <summary>
        /// Gates Debug and DebugFormat, which write through UnityEngine.Debug.Log, so the entries
        /// reach Unity log callbacks as LogType.Log.
        /// </summary>
        public bool IsDebugEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gates Warn and WarnFormat; entries are written as Unity warnings.
        /// </summary>
        public bool IsWarnEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gates Error and ErrorFormat; entries are written as Unity errors.
        /// </summary>
        public bool IsErrorEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Logs a message object as a Unity log entry if debug logging is enabled.
        /// </summary>
        /// <param name="message">
        /// The message object to log.
        /// </param>
        public void Debug(object message)
        {
            // The object is passed through unchanged and Unity turns it into text.
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(message);
            }
        }

        /// <summary>
        /// Logs a message object and an exception as Unity log entries if debug logging is enabled.
        /// </summary>
        /// <param name="message">The message object to log; skipped when null.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Debug(object message, Exception exception)
        {
            // A null message is skipped so only the exception is written, and the exception goes
            // through LogException as a separate entry.
            if (IsDebugEnabled)
            {
                if (message != null)
                    UnityEngine.Debug.Log(message);
                UnityEngine.Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Logs a formatted message string as a Unity log entry if debug logging is enabled.
        /// </summary>
        /// <param name="format">A String containing zero or more format items</param>
        /// <param name="args">An Object array containing zero or more objects to format</param>
        /// <remarks>
        /// <para>
        /// The message is formatted using the <c>String.Format</c> method. See
        /// <see cref="M:System.String.Format(string,object[])"/> for details of the syntax of the format string
        /// and the behavior of the formatting.
        /// </para>
        /// </remarks>
        public void DebugFormat(string format, params object[] args)
        {
            // Formatting happens only inside the check, so a disabled level costs no string
            // building. A malformed format string throws FormatException only when the level is
            // enabled.
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(string.Format(format, args));
            }
        }

        /// <summary>
        /// Logs a formatted message string as a Unity log entry if debug logging is enabled.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider"/> that supplies culture-specific formatting information.</param>
        /// <param name="format">A String containing zero or more format items</param>
        /// <param name="args">An Object array containing zero or more objects to format</param>
        /// <remarks>
        /// <para>
        /// The message is formatted using the <c>String.Format</c> method. See
        /// <see cref="M:System.String.Format(string,object[])"/> for details of the syntax of the format string
        /// and the behavior of the formatting.
        /// </para>
        /// </remarks>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            // Same as the overload above, but number and date formatting follow the given
            // provider.
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(string.Format(provider, format, args));
            }
        }

        /// <summary>
        /// Logs a message object as a Unity warning if warning logging is enabled.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Warn(object message)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(message);
            }
        }

        /// <summary>
        /// Logs a message object as a Unity warning and an exception if warning logging is enabled.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Warn(object message, Exception exception)
        {
            // Unlike the Debug overload, the message is written even when null, followed by the
            // exception as a second entry.
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(message);
                UnityEngine.Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Logs a formatted message string as a Unity warning if warning logging is enabled.
        /// </summary>
        /// <param name="format">A String containing zero or more format items</param>
        /// <param name="args">An Object array containing zero or more objects to format</param>
        /// <remarks>
        /// <para>
        /// The message is formatted using the <c>String.Format</c> method. See
        /// <see cref="M:System.String.Format(string,object[])"/> for details of the syntax of the format string
        /// and the behavior of the formatting.
        /// </para>
        /// </remarks>
        public void WarnFormat(string format, params object[] args)
        {
            // As with DebugFormat, nothing is formatted while warnings are disabled.
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(string.Format(format, args));
            }
        }

        /// <summary>
        /// Logs a formatted message string as a Unity warning if warning logging is enabled.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider"/> that supplies culture-specific formatting information.</param>
        /// <param name="format">A String containing zero or more format items</param>
        /// <param name="args">An Object array containing zero or more objects to format</param>
        /// <remarks>
        /// <para>
        /// The message is formatted using the <c>String.Format</c> method. See
        /// <see cref="M:System.String.Format(string,object[])"/> for details of the syntax of the format string
        /// and the behavior of the formatting.
        /// </para>
        /// </remarks>
        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(string.Format(provider, format, args));
            }
        }

        /// <summary>
        /// Logs a message object as a Unity error if error logging is enabled.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Error(object message)
        {
            // Errors are on by default, and this entry arrives at log callbacks as LogType.Error.
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(message);
            }
        }

        /// <summary>
        /// Logs a message object as a Unity error and an exception if error logging is enabled.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Error(object message, Exception exception)
        {
            // Writes two entries, the error message first and then the exception, so listeners see
            // them in that order.
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(message);
                UnityEngine.Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Logs a formatted message string as a Unity error if error logging is enabled.
        /// </summary>
        /// <param name="format">A String containing zero or more format items</param>
        /// <param name="args">An Object array containing zero or more objects to format</param>
        /// <remarks>
        /// <para>
        /// The message is formatted using the <c>String.Format</c> method. See
        /// <see cref="M:System.String.Format(string,object[])"/> for details of the syntax of the format string
        /// and the behavior of the formatting.
        /// </para>
        /// </remarks>
        public void ErrorFormat(string format, params object[] args)
        {
            // Formatting waits until the check passes, and an invalid format string throws here
            // rather than being logged.
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(string.Format(format, args));
            }
        }

        /// <summary>
        /// Logs a formatted message string as a Unity error if error logging is enabled.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider"/> that supplies culture-specific formatting information.</param>
        /// <param name="format">A String containing zero or more format items</param>
        /// <param name="args">An Object array containing zero or more objects to format</param>
        /// <remarks>
        /// <para>
        /// The message is formatted using the <c>String.Format</c> method. See
        /// <see cref="M:System.String.Format(string,object[])"/> for details of the syntax of the format string
        /// and the behavior of the formatting.
        /// </para>
        /// </remarks>
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(string.Format(provider, format, args));
            }
        }
        #endregion
    }
}
