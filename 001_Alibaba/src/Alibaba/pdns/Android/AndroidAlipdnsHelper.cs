/*
 * Bridges to a Java wrapper class for IPv4 host lookups through Unity's JNI helpers.
 * getIPsV4ByHost attaches the current thread to the JVM unless it is the main thread recorded
 * before scene load. It then fetches the cached wrapper class, calls its static lookup and splits
 * the ';'-separated reply into a list. Finally it detaches the thread again if it attached it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alibaba.pdns.Android
{
    public class AndroidAlipdnsHelper
    {
        private static readonly object lockObject = new object();

        // AlipdnsWrapper类，用于调用wrapper的静态方法
        private static AndroidJavaClass wrapper = null;
        /// <summary>
        /// Only a class with a non-zero raw JNI handle is cached. A failed lookup leaves wrapper
        /// null, returns null and is tried again on the next call.
        /// </summary>
        private static AndroidJavaClass getAliDnsWrapper()
        {

            lock (lockObject)
            {
                if (wrapper != null)
                {
                    return wrapper;
                }

                try
                {
                    AndroidJavaClass localwrapper = new AndroidJavaClass("com.braronia.sdk.wrapper.AlipdnsWrapper");
                    if (localwrapper.GetRawClass() != IntPtr.Zero)
                    {
                        wrapper = localwrapper;
                    }

                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }


                return wrapper;
            }
        }


        /// <summary>
        /// Runs on the main thread before the first scene loads. Until then mainThreadId is -1,
        /// which matches no thread, so TryAttachToJvm would attach every caller.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void InitMainThread()
        {
            //需要提前初始化，不能运行时首次call
            mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        public static bool TryAttachToJvm() //使用此方法来确保线程附加到 JVM，防止出现 not attach to vm 错误。
        {
            // The main thread is never attached here, so the false result also keeps
            // getIPsV4ByHost from detaching it.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                return false;
            }

            var ret = true;
            try
            {
                ret = AndroidJNI.AttachCurrentThread() == 0;
            }
            catch (Exception ex)
            {
                ret = false;
            }

            return ret; //0 success other failed
        }

       public static string HTTP = "http";
        public static string HTTPS = "https";
        /// <summary>
        /// These are the DNS record type numbers for A (1) and AAAA (28) records.
        /// </summary>
        public static string QTYPE_IPV4 = "1"; // ipv4
        public static string QTYPE_IPV6 = "28"; // ipv6
        private static int mainThreadId = -1;


        public static List<string> getIPsV4ByHost(string hostName)
        {
            bool isAttached = TryAttachToJvm();
            AndroidJavaClass wrapper = getAliDnsWrapper();
            List<string> result = null;

            if (wrapper != null)
            {

                try
                {
                    string ips = wrapper.CallStatic<string>("getIPsV4ByHost", hostName);
                    result = new List<string>();

                    string[] ipArray = ips.Split(';');
                    for (int i = 0; i < ipArray.Length; i++)
                    {
                        if (ipArray[i] != null && !ipArray[i].Equals(""))
                            result.Add(ipArray[i]);
                    }


                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (isAttached)
            {
                AndroidJNI.DetachCurrentThread();
            }

            return result;
        }
        
        
        
    }
}
