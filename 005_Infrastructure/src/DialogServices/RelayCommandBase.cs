/*
 * Implements ICommand over delegates, turning the synchronous action into a task and logging
 * construction, CanExecute checks, entry and exit. Every exception the action throws is caught,
 * shown in a message box and logged instead of reaching the caller. The logger comes from
 * CommonServiceLocator only when a provider is set; without one, all logging is skipped.
 * CanExecuteChanged is raised on the synchronization context captured when the command was
 * created.
 */
using LogServices;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Infrastructure.DialogServices
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other
    /// objects by invoking delegates. The default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public abstract class RelayCommandBase : ICommand
    {
        private readonly ILogService log;

        /// <summary>
        /// Captured in the constructor; null when the command is created on a thread without a
        /// context, in which case handlers run on the raising thread.
        /// </summary>
        private SynchronizationContext _synchronizationContext;
        protected readonly Func<object, Task> _executeMethod;
        protected readonly Func<object, bool> _canExecuteMethod;

        private readonly string CommandName = "";
        protected RelayCommandBase(
            Action<object> executeMethode,
            Func<object, bool> canExecuteMethode,
            string methodeName)
        {
            if (executeMethode == null || 
                canExecuteMethode == null)
                throw new ArgumentNullException("executeMethode", "RelayCommandDelegatesCannotBeNull");

            TypeInfo typeInfo = typeof(object).GetTypeInfo();

            if (typeInfo.IsValueType)
            {
                if ((!typeInfo.IsGenericType) || (!typeof(Nullable<>).GetTypeInfo().IsAssignableFrom(typeInfo.GetGenericTypeDefinition().GetTypeInfo())))
                    throw new InvalidCastException("RelayCommandInvalidGenericPayloadType");
            }
            this.CommandName = methodeName;

            if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                 log = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogService>();
                log?.Verbose(LogItem.Create($"Constructor for {CommandName} "));
            }
           

            // Task.Delay(0) returns an already completed task, so awaiting it continues at once.
            // An exception from the action is thrown while this delegate runs inside Execute's try
            // block.
            this._executeMethod = p => { executeMethode(p); return Task.Delay(0); };
            this._canExecuteMethod = canExecuteMethode;

            // Remember the current synchronization context.
            this._synchronizationContext = SynchronizationContext.Current;
        }

        #region ICommandMembers
  
        public virtual event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler handler = this.CanExecuteChanged;
            if (handler != null)
            {
                // When raised from another context, handlers are posted to the captured context
                // and run later. On the same context they run before this method returns.
                if (this._synchronizationContext != null &&
                   this._synchronizationContext != SynchronizationContext.Current)
                    this._synchronizationContext.Post(o => handler(this, EventArgs.Empty), null);
                else
                    handler(this, EventArgs.Empty);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }


        #endregion

        #region Public Methods

        protected virtual bool CanExecute(object parameter)
        {
            // A missing predicate counts as executable.
            var htCan = _canExecuteMethod == null || _canExecuteMethod(parameter);
            log?.Verbose(LogItem.Create($"===> {CommandName} CanExecute={htCan}"));

            return htCan;
        }


        /// <summary>
        /// Exceptions from the action never propagate: they produce a message box and an error log
        /// entry, and the exit entry is logged in both cases.
        /// </summary>
        protected virtual async Task Execute(object parameter)
        {
            log?.Information(LogItem.Create($"===> Invoke {CommandName} "));
            try
            {
                await this._executeMethod(parameter);
            }
            catch (Exception ex)
            {
                Infrastructure.DialogServices.MessageBox.MessageBoxService.Show($"Hoppala, das hätte nicht passieren dürfen:\n{ex.Message}");

                log?.Error(ex,LogItem.Create($"Command {CommandName} failed"));
           }
            log?.Information(LogItem.Create($"===> Exit {CommandName} "));

        }
       
        async void ICommand.Execute(object parameter)
        {
            await Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        #endregion
    }
}
