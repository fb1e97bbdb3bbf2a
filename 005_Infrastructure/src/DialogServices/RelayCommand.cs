/*
 * Adapts a parameterless Action and an optional Func<bool> to RelayCommandBase, naming the command
 * DeclaringType.Method for its log lines. For example, the method group ClosePopupClick on
 * PopUpContainerViewmodel yields PopUpContainerViewmodel.ClosePopupClick.
 */
using System;
using System.Threading.Tasks;

namespace Infrastructure.DialogServices
{
    //################################################################################################################################
    [System.Diagnostics.DebuggerStepThrough]
    public class RelayCommand : RelayCommandBase
    {
        /// <summary>
        /// Without a predicate the command can always execute.
        /// </summary>
        public RelayCommand(Action executeMethode)
            : this(executeMethode, () => true)
        { }
        
        public RelayCommand(
            Action executeMethode, 
            Func<bool> canExecuteMethode)
            : base(o => executeMethode(),
               o => canExecuteMethode(), 
               $"{executeMethode.Method.DeclaringType.Name}.{executeMethode.Method.Name}")
        {
            if (executeMethode == null || 
                canExecuteMethode == null)
                throw new ArgumentNullException("executeMethode", "RelayCommandDelegatesCannotBeNull");
        }

        public virtual bool CanExecute()
        {
            return CanExecute(null);
        }
        /// <summary>
        /// The returned task completes after the action has run and any exception has been shown
        /// and logged.
        /// </summary>
        public virtual Task Execute()
        {

            return Execute(null);
        }

    }

    /// <summary>
    /// The same for a command whose parameter is passed to the action and to the predicate.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class RelayCommand<T> : RelayCommandBase
    {
        public RelayCommand(Action<T> executeMethode)
            : this(executeMethode, o => true)
        { }

        public RelayCommand(
            Action<T> executeMethode,
            Func<T, bool> canExecuteMethode)
            : base(o => executeMethode((T)o),
               o => canExecuteMethode((T)o),
               $"{executeMethode.Method.DeclaringType.Name}.{executeMethode.Method.Name}")
        {
        }
    }
}
