// Stand-in for Unity's platform bridges: Java (Android) and iPhone utilities. Off Android no
// Java class has a static Activity, so the scripts take their own null branches.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }

    public static class iPhoneUtils
    {
        public static void Vibrate()
        {
        }
    }
}
