// Stand-in for Unity.Interception (not served by the package registries here): interface
// interception for the real Unity container. A type registered with Interceptor<InterfaceInterceptor>
// and InterceptionBehavior<T> is handed out as a proxy of its interface (RealProxy) that passes each
// call through the behaviours before it reaches the object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Unity.Builder;
using Unity.Extension;
using Unity.Injection;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;
using Unity.Policy;
using Unity.Strategies;

namespace Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception
{
    public class InterfaceInterceptor { }
}

namespace Unity.Interception.InterceptionBehaviors
{
    public interface IInterceptionBehavior
    {
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);
        IEnumerable<Type> GetRequiredInterfaces();
        bool WillExecute { get; }
    }
}

namespace Unity.Interception.PolicyInjection.Pipeline
{
    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);
    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();

    public interface IMethodInvocation
    {
        MethodBase MethodBase { get; }
        object Target { get; }
        object[] Arguments { get; }
        IMethodReturn CreateMethodReturn(object returnValue);
        IMethodReturn CreateExceptionMethodReturn(Exception ex);
    }

    public interface IMethodReturn
    {
        object ReturnValue { get; }
        Exception Exception { get; }
    }
}

namespace Unity.Interception.ContainerIntegration
{
    internal class InterceptionPolicy
    {
        public bool Interface;
        public readonly List<Type> Behaviors = new List<Type>();

        public static InterceptionPolicy Of<TPolicySet>(ref TPolicySet policies) where TPolicySet : IPolicySet
        {
            var p = policies.Get(typeof(InterceptionPolicy)) as InterceptionPolicy;
            if (p == null) policies.Set(typeof(InterceptionPolicy), p = new InterceptionPolicy());
            return p;
        }
    }

    public class Interceptor<TInterceptor> : InjectionMember
    {
        /// <summary>
        /// The TInterceptor argument is ignored, so any interceptor type gives the same interface
        /// proxy, unlike Unity, where it chooses the kind of interception.
        /// </summary>
        public override void AddPolicies<TContext, TPolicySet>(Type registeredType, Type mappedType, string name, ref TPolicySet policies) =>
            InterceptionPolicy.Of(ref policies).Interface = true;
    }

    public class InterceptionBehavior<TBehavior> : InjectionMember where TBehavior : IInterceptionBehavior
    {
        public override void AddPolicies<TContext, TPolicySet>(Type registeredType, Type mappedType, string name, ref TPolicySet policies) =>
            InterceptionPolicy.Of(ref policies).Behaviors.Add(typeof(TBehavior));
    }
}

namespace Unity.Interception
{
    using Unity.Interception.ContainerIntegration;

    public class Interception : UnityContainerExtension
    {
        protected override void Initialize() => Context.Strategies.Add(new InterceptionStrategy(), UnityBuildStage.PostInitialization);
    }

    internal class InterceptionStrategy : BuilderStrategy
    {
        public override void PostBuildUp(ref BuilderContext context)
        {
            var policy = context.Registration?.Get(typeof(InterceptionPolicy)) as InterceptionPolicy;
            // A registration whose type is not an interface is silently handed out unproxied.
            if (policy == null || !policy.Interface || context.Existing == null || !context.RegistrationType.IsInterface) return;
            var behaviors = new List<IInterceptionBehavior>();
            foreach (var b in policy.Behaviors) behaviors.Add((IInterceptionBehavior)context.Container.Resolve(b, null));
            // GetRequiredInterfaces is never consulted, so the proxy implements only the
            // registered interface, unlike Unity, which adds the interfaces the behaviours
            // require.
            context.Existing = new InterfaceProxy(context.RegistrationType, context.Existing, behaviors).GetTransparentProxy();
        }
    }

    internal class InterfaceProxy : RealProxy
    {
        private readonly object target;
        private readonly List<IInterceptionBehavior> behaviors;

        public InterfaceProxy(Type type, object target, List<IInterceptionBehavior> behaviors) : base(type)
        {
            this.target = target;
            this.behaviors = behaviors.Where(b => b.WillExecute).ToList();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var invocation = new Invocation(call.MethodBase, target, call.Args);
            int index = 0;
            GetNextInterceptionBehaviorDelegate next = null;
            // Each call of next hands out the following behaviour that will execute and, once they
            // run out, the real call. With two behaviours, index goes 0, then 1, then the target
            // is invoked.
            next = () => index < behaviors.Count
                ? behaviors[index++].Invoke
                : (InvokeInterceptionBehaviorDelegate)((input, _) => Call(input));
            var result = next()(invocation, next);
            return result.Exception != null
                ? new ReturnMessage(result.Exception, call)
                : new ReturnMessage(result.ReturnValue, invocation.Arguments, invocation.Arguments.Length, call.LogicalCallContext, call);
        }

        private static IMethodReturn Call(IMethodInvocation input)
        {
            try
            {
                return input.CreateMethodReturn(input.MethodBase.Invoke(input.Target, input.Arguments));
            }
            catch (TargetInvocationException e)
            {
                // Only TargetInvocationException is unwrapped. Any other reflection failure
                // escapes from Invoke instead of becoming an exception return.
                return input.CreateExceptionMethodReturn(e.InnerException);
            }
        }
    }

    internal class Invocation : IMethodInvocation
    {
        public Invocation(MethodBase method, object target, object[] args)
        {
            MethodBase = method;
            Target = target;
            Arguments = args;
        }

        public MethodBase MethodBase { get; }
        public object Target { get; }
        public object[] Arguments { get; }
        public IMethodReturn CreateMethodReturn(object returnValue) => new Return { ReturnValue = returnValue };
        public IMethodReturn CreateExceptionMethodReturn(Exception ex) => new Return { Exception = ex };

        private class Return : IMethodReturn
        {
            public object ReturnValue { get; set; }
            public Exception Exception { get; set; }
        }
    }
}
