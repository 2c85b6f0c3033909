// Stand-in for Unity's bridge to Java: a Java class is stood in for by a C# class of the same full name
// (in stubs/Plugins); its static fields and methods and its objects' methods are reached by reflection.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        readonly Type m_Type;
        readonly object m_Instance;

        internal AndroidJavaObject(Type type, object instance)
        {
            m_Type = type;
            m_Instance = instance;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(m_Instance, methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(null, methodName, args);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            FieldInfo field = m_Type.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
            }
            object value = field.GetValue(null);
            if (typeof(FieldType) == typeof(AndroidJavaObject))
            {
                return (FieldType)(object)new AndroidJavaObject(value.GetType(), value);
            }
            return (FieldType)value;
        }

        void Invoke(object instance, string methodName, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | (instance == null ? BindingFlags.Static : BindingFlags.Instance);
            // Matches name and argument count only; Unity also matches the Java argument types.
            MethodInfo method = m_Type.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            }
            try
            {
                method.Invoke(instance, args);
            }
            catch (TargetInvocationException e)
            {
                throw new AndroidJavaException(e.InnerException.ToString());
            }
        }

        /// <summary>
        /// Does nothing here; Unity frees the Java reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }

        static Type FindClass(string className)
        {
            Type type = Host.FindType(className);
            if (type == null)
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
            return type;
        }
    }
}
