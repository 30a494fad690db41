/*
 * Reports, computed once, whether the device's Android SDK level is at least 26. It also looks up
 * a host's IPv4 addresses by running the Android helper's blocking lookup on the
 * NoMainThreadRunner worker and awaiting the result.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using AliPDNS;
using Alibaba.pdns.Android;

using UnityEngine;

namespace Alibaba.pdns
{
    public class AlipdnsHelper
    {
        /// <summary>
        /// The true argument makes the Lazy thread-safe, so the JNI check runs once even if several
        /// threads read IsSupportedPDNS at the same time.
        /// </summary>
        private static Lazy<bool> _isOsVersionSupported = new Lazy<bool>(GetOsVersionIsSupported,true);

        public static bool IsSupportedPDNS
        {
            get { return _isOsVersionSupported.Value; }
        }


        
        private static bool GetOsVersionIsSupported()
        {
            try
            {
                // Attaches whichever thread first reads the property to the JVM before the Java
                // class lookup; a failure here or in the lookup reaches the catch and reports
                // false.
                AndroidJNI.AttachCurrentThread();
                using (var osBuildVersion = new AndroidJavaClass("android.os.Build$VERSION"))
                {
                    var version = osBuildVersion.GetStatic<int>("SDK_INT");
                    
                    if (version >= 26)
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }




        public  static async System.Threading.Tasks.Task<List<string>>  getIPsV4ByHost(string hostName)
        {
            
            NoMainThreadRunner.Instance.Init();
            Debug.Log("getIPsV4ByHost 线程ID"+System.Threading.Thread.CurrentThread.ManagedThreadId);
            // There is no ConfigureAwait(false), so once the worker finishes, the method resumes
            // on the caller's captured context if there is one.
            return await NoMainThreadRunner.Instance.RunAsync<List<string>>(()=>
                {
                    Debug.Log("线程ID"+System.Threading.Thread.CurrentThread.ManagedThreadId);
                    return AndroidAlipdnsHelper.getIPsV4ByHost(hostName);
                }
                
            );
            
        }
        
        
        
        
    }
    
}
