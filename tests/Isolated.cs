using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test body on fresh copies of the engine, the game and the start, as a new process would: the
/// game keeps much of its state in static fields. The body must be a static lambda.
/// </summary>
public static class Isolated
{
    public static void Run(Action body)
    {
        MethodInfo method = body.Method;
        string dir = Path.GetDirectoryName(typeof(Isolated).Assembly.Location);
        var context = new Fresh(dir);
        try
        {
            Type type = context.LoadFromAssemblyPath(typeof(Isolated).Assembly.Location).GetType(method.DeclaringType.FullName, true);
            MethodInfo copy = type.GetMethod(method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // Types named in saved files resolve to the fresh copies too.
            using (context.EnterContextualReflection())
                copy.Invoke(copy.IsStatic ? null : Activator.CreateInstance(type, true), null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
    }

    sealed class Fresh : AssemblyLoadContext
    {
        readonly string dir;

        public Fresh(string dir) : base(isCollectible: true) => this.dir = dir;

        protected override Assembly Load(AssemblyName name) =>
            name.Name is "UnityEngine" or "Assembly-CSharp" or "Host" or "Tests" or "Newtonsoft.Json"
                ? LoadFromAssemblyPath(Path.Combine(dir, name.Name + ".dll"))
                : null;
    }
}
