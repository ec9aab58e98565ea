/*
 * Builds the JSON body of an error report from the startup arguments and an exception. The
 * JsonProperty names set the snake_case keys of the sent object, and the constructor fills only
 * the first four fields, leaving the rest empty for the caller.
 */
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// An unhandled exception as ServerReporter sends it; the caller fills in the version,
    /// language, activation id and product.
    /// </summary>
    public class ErrorReport
    {
        [JsonProperty(PropertyName = "arguments")]
        public string Arguments { get; set; } = "";
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; } = "";
        [JsonProperty(PropertyName = "details")]
        public string Details { get; set; } = "";
        [JsonProperty(PropertyName = "os_version")]
        public string OsVersion { get; set; } = "";
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; } = "";
        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; } = "";
        [JsonProperty(PropertyName = "activation")]
        public string ActivationId { get; set; } = "";
        [JsonProperty(PropertyName = "product_code_name")]
        public string ProductCodeName { get; set; } = "";

        public ErrorReport(string startupArguments, Exception exception)
        {
            // A null arguments string or a null exception leaves empty strings rather than nulls,
            // so these fields are always serialised as text.
            Arguments = startupArguments ?? "";
            Message = exception?.Message ?? "";
            // Exception.ToString gives the type, message and stack trace, including inner
            // exceptions, so Details carries more than Message.
            Details = exception?.ToString() ?? "";
            OsVersion = WindowsVersionHelper.GetWindowsVersion();
        }
    }
}
