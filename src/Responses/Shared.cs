/*
 * Callback payload types build on CallbackMessage, which carries a ModelType and a success flag,
 * and each subclass adds one typed payload property for a particular kind of response.
 */
using static ApiSup.Responses.Target;
using ApiSup.Models;

namespace ApiSup.Responses
{
    public class CallbackMessage
    {
        public ModelType ModelType { get; set; }

        /// <summary>
        /// Indicates whether or not the operation succeeded
        /// </summary>
        public bool JsonSuccess { get; set; }
    }

    public class CallbackMessageAllowed : CallbackMessage
    {
        public KeyBlackVersion KeyBlackVersionValue { get; set; }
    }

    public class CallbackMessageIpAddressVirtual : CallbackMessage
    {
        public IpCountryModelVirtual IpCountryModelVirtualMessage { get; set; }
    }

    public class CallbackMessageUserDetails : CallbackMessage
    {
        public UserDetails UserDetailsMessage { get; set; }
    }
}
