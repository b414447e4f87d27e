// Replacement for MonoMod.RuntimeDetour's hook calls, handing the patching on to Lib.Harmony. Hooks
// on methods that return nothing, as the plug-in uses them.
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private readonly MethodBase from;
        private readonly Delegate to;

        /// <summary>
        /// MonoMod's Hook applies itself when constructed unless its config says otherwise; this
        /// one patches nothing until Apply is called.
        /// </summary>
        public Hook(MethodBase from, Delegate to)
        {
            this.from = from;
            this.to = to;
        }

        public void Apply()
        {
            HookGen.HookEndpointManager.Add(from, to);
        }
    }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    /// <summary>
    /// Each hook takes orig, shaped like the method with the instance first, then the method's
    /// arguments. The last hook added runs outermost; orig of the first runs the method's own body.
    /// </summary>
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour");
        private static readonly MethodInfo prefix = typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo run = typeof(HookEndpointManager).GetMethod(nameof(Run), BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        [ThreadStatic]
        private static bool runOriginal;

        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out var methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(prefix));
            }
            methodHooks.Add(hookDelegate);
        }

        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (hooks.TryGetValue(method, out var methodHooks) && methodHooks.Remove(hookDelegate) && methodHooks.Count == 0)
            {
                hooks.Remove(method);
                harmony.Unpatch(method, prefix);
            }
        }

        private static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod)
        {
            if (runOriginal)
            {
                runOriginal = false;
                return true;
            }
            var methodHooks = hooks[__originalMethod].ToList();
            Run(__originalMethod, methodHooks, methodHooks.Count - 1, __args.Prepend(__instance).ToArray());
            return false;
        }

        private static void Run(MethodBase method, List<Delegate> methodHooks, int index, object[] args)
        {
            try
            {
                if (index < 0)
                {
                    runOriginal = true;
                    method.Invoke(args[0], args.Skip(1).ToArray());
                    return;
                }
                var hook = methodHooks[index];
                var orig = Orig(hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType, method, methodHooks, index - 1);
                hook.DynamicInvoke(args.Prepend(orig).ToArray());
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>
        /// Builds the orig delegate a hook is handed: it runs the next hook inward, or the method.
        /// </summary>
        private static Delegate Orig(Type origType, MethodBase method, List<Delegate> methodHooks, int index)
        {
            var parameters = origType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            var args = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
            var call = Expression.Call(run, Expression.Constant(method, typeof(MethodBase)), Expression.Constant(methodHooks), Expression.Constant(index), args);
            return Expression.Lambda(origType, call, parameters).Compile();
        }
    }
}
