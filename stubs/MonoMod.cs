// Working replacement for MonoMod.RuntimeDetour's Hook and HookEndpointManager: real detours, handed on
// to Lib.Harmony. A hook is called with orig, self and the arguments; orig runs the next hook inward and
// at last the method's own body; once its last hook is removed, a method runs its own body again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private readonly MethodBase from;
        private readonly Delegate to;

        public Hook(MethodBase from, Delegate to)
        {
            this.from = from;
            this.to = to;
        }

        public void Apply() => HookGen.HookEndpointManager.Add(from, to);
    }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        // The method whose next call, made by the innermost orig, runs its own body.
        [ThreadStatic] private static MethodBase ownBody;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out var methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
                var returnsValue = method is MethodInfo info && info.ReturnType != typeof(void);
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager).GetMethod(returnsValue ? nameof(ValuePrefix) : nameof(VoidPrefix), BindingFlags.Static | BindingFlags.NonPublic)));
            }
            methodHooks.Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out var methodHooks) || !methodHooks.Remove(hook) || methodHooks.Count > 0)
                return;
            hooks.Remove(method);
            harmony.Unpatch(method, HarmonyPatchType.Prefix, harmony.Id);
        }

        // Harmony gives no __result to a void method; the result of its hooks is dropped.
        private static bool VoidPrefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            object result = null;
            return ValuePrefix(__originalMethod, __instance, __args, ref result);
        }

        private static bool ValuePrefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            if (ownBody == __originalMethod)
            {
                ownBody = null;
                return true;
            }
            __result = CallHooks(__originalMethod, __instance, __args);
            return false;
        }

        private static object CallHooks(MethodBase method, object self, object[] args)
        {
            var methodHooks = hooks[method].ToArray();
            return Call(method, methodHooks, methodHooks.Length - 1, self, args);
        }

        // Calls hook number index (the last one added is outermost), or below the first one the body.
        private static object Call(MethodBase method, Delegate[] methodHooks, int index, object self, object[] args)
        {
            try
            {
                if (index < 0)
                {
                    ownBody = method;
                    return method.Invoke(self, args);
                }
                var hook = methodHooks[index];
                var orig = Forward(hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType, origArgs =>
                    method.IsStatic
                        ? Call(method, methodHooks, index - 1, null, origArgs)
                        : Call(method, methodHooks, index - 1, origArgs[0], origArgs.Skip(1).ToArray()));
                var hookArgs = method.IsStatic ? args : new[] { self }.Concat(args);
                return hook.DynamicInvoke(new object[] { orig }.Concat(hookArgs).ToArray());
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // A delegate of the given type that hands its arguments to call.
        private static Delegate Forward(Type delegateType, Func<object[], object> call)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Expression body = Expression.Invoke(Expression.Constant(call),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void))
                body = Expression.Convert(body, invoke.ReturnType);
            return Expression.Lambda(delegateType, body, parameters).Compile();
        }
    }
}
