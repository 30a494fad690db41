// Stand-in for the Android device's Java side: the two Java classes the SDK loads, answered on this
// machine. Any other class name throws, as a missing Java class does.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
    public static class AndroidJNI
    {
        public static int AttachCurrentThread() => 0;

        public static int DetachCurrentThread() => 0;
    }

    public class AndroidJavaClass : IDisposable
    {
        private const string BuildVersion = "android.os.Build$VERSION";
        private const string AlipdnsWrapper = "com.braronia.sdk.wrapper.AlipdnsWrapper";

        private readonly string className;

        /// <summary>
        /// The device's API level, read as android.os.Build$VERSION.SDK_INT.
        /// </summary>
        public static int SdkInt { get; set; } = 30;

        public AndroidJavaClass(string className)
        {
            if (className != BuildVersion && className != AlipdnsWrapper)
            {
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            }

            this.className = className;
        }

        public IntPtr GetRawClass() => new IntPtr(1);

        public T GetStatic<T>(string fieldName)
        {
            if (className != BuildVersion || fieldName != "SDK_INT")
            {
                throw new Exception("java.lang.NoSuchFieldError: " + fieldName);
            }

            return (T)(object)SdkInt;
        }

        /// <summary>
        /// The wrapper's getIPsV4ByHost answers with this machine's resolver: the host's IPv4
        /// addresses joined with ';', in place of the HTTP DNS service.
        /// </summary>
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className != AlipdnsWrapper || methodName != "getIPsV4ByHost")
            {
                throw new Exception("java.lang.NoSuchMethodError: " + methodName);
            }

            var addresses = Dns.GetHostAddresses((string)args[0]).Where(address => address.AddressFamily == AddressFamily.InterNetwork);
            return (T)(object)string.Join(";", addresses);
        }

        public void Dispose()
        {
        }
    }
}
