// Stand-in for the X86Caller of JTLwawiExtern.dll (JTL-Wawi's Windows DLL, not served by any registry): loads the workflow assembly and calls its method.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// Calls a method of the JTL workflow assembly (JTLwawiExtern.dll). The first argument is the
/// path of that assembly, the others are handed to the method. A missing assembly, type or method
/// throws, and JTLWorkflow logs it.
/// </summary>
public static class X86Caller
{
    public static object Call(string typeName, string methodName, object[] args)
    {
        var assemblyPath = args == null || args.Length == 0 ? null : args[0] as string;
        if (string.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
        {
            throw new FileNotFoundException("JTL workflow assembly not found", assemblyPath);
        }

        var type = Assembly.LoadFrom(assemblyPath).GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
        if (type == null)
        {
            throw new TypeLoadException("Type " + typeName + " not found in " + assemblyPath);
        }

        var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
        if (method == null)
        {
            throw new MissingMethodException(typeName, methodName);
        }

        var target = method.IsStatic ? null : Activator.CreateInstance(type);
        return method.Invoke(target, args.Skip(1).ToArray());
    }
}
