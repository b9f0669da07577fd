using ApiSup.Models;

namespace ApiSup.Responses
{
    /// <summary>
    /// Result of an activation call, with its success flag.
    /// </summary>
    public class CallbackMessageActivation
    {
        public ActivationStatusModel KeyActivateModel { get; set; }

        /// <summary>
        /// Indicates whether or not the operation succeeded
        /// </summary>
        public bool JsonSuccess { get; set; }
    }
}
