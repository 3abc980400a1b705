/*
 * Plain data classes that hold boolean flags for validating passwords, IP addresses, subnet masks
 * and port numbers; they carry default values but no logic of their own.
 */
using DigitalMicrophoneManager.Views.CustomControls;
using Reactive.Bindings.Extensions;
using System.Net.NetworkInformation;
using System.Text.Encodings.Web;
using System.Text.Json;
using Newtonsoft.Json.Linq;

namespace DigitalMicrophoneManager.Extensions
{
    /// <summary>
    /// By default any password is accepted, and the three narrower character-class flags are off.
    /// </summary>
    public class PasswordConstraints
    {
        public bool IsAnyPassword = true;
        public bool IsContainsNumOnly = false;
        public bool IsContainsAlphabetOnly = false;
        public bool IsContainsBothNumAndAlphabet = false;
    }

    /// <summary>
    /// By default only private addresses are allowed; every other address class and the
    /// current-Ethernet restriction start disabled.
    /// </summary>
    public class IpAddressConstraints
    {
        public bool IsPrivateAddressValid = true;
        public bool IsLoopbackAddressValid = false;
        public bool IsGlobalAddressValid = false;
        public bool IsLinkLocalAddressValid = false;
        public bool IsMulticastAddressValid = false;
        public bool IsBroadcastAddressValid = false;
        public bool IsOnlyAvailableIpAddressOnCurrentEthernet = false;
    }

    public class SubnetMaskAddressConstraints
    {
        public bool IsAllZerosOrOnesInvalid = true;
    }

    /// <summary>
    /// All named service ports start accepted, but the flag for arbitrary ports starts off.
    /// </summary>
    public class PortNumberConstraints
    {
        public bool IsAnyPortValid = false;
        public bool IsRTSPPortValid = true;
        public bool IsWebServerPortValid = true;
        public bool IsUpnpServerPortValid = true;
        public bool IsHttpServerPortValid = true;
        public bool IsRTSPOverHttpServerPortValid = true;
        public bool IsRTSPOverHttpPortValid = true;
        public bool IsWsclientPortValid = true;
    }
}
