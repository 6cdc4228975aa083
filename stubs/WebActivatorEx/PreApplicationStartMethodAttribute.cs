// Stand-in for the WebActivatorEx package (not served by any registry here): own code, only the members
// this program calls. System.Web runs ActivationManager.Run before the application starts, and it runs
// every method that an assembly registers with WebActivatorEx.PreApplicationStartMethodAttribute.
using System;
using System.Linq;
using System.Reflection;

[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : Attribute
    {
        public Type Type { get; private set; }
        public string MethodName { get; private set; }

        public PreApplicationStartMethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public void InvokeMethod()
        {
            Type.GetMethod(MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }
    }

    public static class ActivationManager
    {
        private static bool m_bol_ejecutado;

        public static void Run()
        {
            if (m_bol_ejecutado)
                return;
            m_bol_ejecutado = true;
            foreach (var attribute in typeof(ActivationManager).Assembly.GetCustomAttributes<PreApplicationStartMethodAttribute>().ToList())
                attribute.InvokeMethod();
        }
    }
}
