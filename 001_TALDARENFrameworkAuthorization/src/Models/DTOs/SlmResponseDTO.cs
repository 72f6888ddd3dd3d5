using System;
using TALDAREN.Framework.Authorization.Enums;
using System.Text.Json.Serialization;

namespace TALDAREN.Framework.Authorization.Models.DTOs
{
    /// <summary>
    /// Represents a simple response object for a product activation request.
    /// </summary>
    public class SlmResponseDTO
    {
        /// <summary>
        /// Gets or sets the status code for the response.
        /// </summary>
        [JsonPropertyName("code")]
        public int Code { get; set; }

        /// <summary>
        /// Gets or sets the error message for the response.
        /// </summary>
        [JsonPropertyName("errorMsg")]
        public string ErrorMsg { get; set; }

        /// <summary>
        /// Gets or sets the message for the response.
        /// </summary>
        [JsonPropertyName("msg")]
        public string Msg { get; set; }

        /// <summary>
        /// Gets or sets the trace identifier for the response.
        /// </summary>
        [JsonPropertyName("traceId")]
        public string TraceId { get; set; }

        /// <summary>
        /// Checks the response and returns a tuple containing the result and message.
        /// </summary>
        /// <returns>A tuple containing the result and message.</returns>
        public (AuthorizeResult Result, string Msg) Check()
        {
            // Codes other than 0, 110000 and 110001 fall to Error. For failures the error message
            // is preferred and Msg is used only when ErrorMsg is null; an empty ErrorMsg is still
            // returned as is.
            return Code switch
            {
                0 => (AuthorizeResult.Success, Msg),
                110000 => (AuthorizeResult.InvalidKey, ErrorMsg ?? Msg),
                110001 => (AuthorizeResult.SecretKeyOccupied, ErrorMsg ?? Msg),
                _ => (AuthorizeResult.Error, ErrorMsg ?? Msg),
            };
        }
    }

    /// <summary>
    /// Represents a generic simple response object for a product activation request.
    /// </summary>
    /// <typeparam name="T">The type of data contained in the response.</typeparam>
    public class SlmResponseDTO<T> : SlmResponseDTO
    {
        /// <summary>
        /// Gets or sets the data for the response.
        /// </summary>
        [JsonPropertyName("data")]
        public T Data { get; set; }
    }

    /// <summary>
    /// Represents a generic simple response object for a product activation request.
    /// </summary>
    /// <typeparam name="T">The type of data contained in the response.</typeparam>
    /// <typeparam name="V">The type of data used for checking the response.</typeparam>
    public class SlmCheckResponseDTO<T, V> : SlmResponseDTO<T> where T : ICheckable<V>
    {
        /// <summary>
        /// Not supported on this type; use <see cref="Check(V)"/> instead.
        /// </summary>
        [Obsolete("Generic class must use Check(V checklist) method instead", true)]
        new public (AuthorizeResult Result, string Msg) Check()
        {
            // Marked obsolete as an error, so calls through this type do not compile. A call
            // through a base-class reference still reaches the base Check, since new hides rather
            // than overrides, and skips the data check.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks the response and returns a tuple containing the result and message.
        /// </summary>
        /// <param name="checklist">The checklist data contained in which it is used to check the response.</param>
        /// <returns>A tuple containing the result and message.</returns>
        public (AuthorizeResult Result, string Msg) Check(V checklist)
        {
            var responseCheck = base.Check();

            // The status code is checked before the data, so a non-zero code is reported as its
            // own result even when the payload carries data.
            if (responseCheck.Result != AuthorizeResult.Success)
                return responseCheck;

            // A success code with no data counts as an error, because there is nothing to check
            // against the checklist.
            if (Data is null)
                return (AuthorizeResult.Error, "License data is missing from the response.");

            // The final result comes from the data's own check, so a successful status can still
            // end as a failure here.
            return Data.Check(checklist);
        }
    }
}
