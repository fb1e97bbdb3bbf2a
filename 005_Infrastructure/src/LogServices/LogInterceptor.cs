/*
 * Interception behaviour that the Bootstrapper puts on the services it registers: each call through
 * the interface is logged with its type and method, and an exception the call ends with is logged
 * before it goes back to the caller.
 */
using System;
using System.Collections.Generic;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace LogServices
{
    public class LogInterceptor : IInterceptionBehavior
    {
        private readonly ILogService log;

        public LogInterceptor(ILogService log)
        {
            this.log = log;
        }

        public bool WillExecute => true;

        public IEnumerable<Type> GetRequiredInterfaces() => Type.EmptyTypes;

        public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            var method = $"{input.MethodBase.DeclaringType?.Name}.{input.MethodBase.Name}";
            log.Verbose(LogItem.Create("Call {Method}", method));
            var result = getNext()(input, getNext);
            if (result.Exception != null)
            {
                log.Error(result.Exception, LogItem.Create("{Method} failed", method));
            }
            return result;
        }
    }
}
