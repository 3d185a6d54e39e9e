/*
 * Extends ICommand with a typed, awaitable execute and typed check.
 */
using System.Threading.Tasks;
using System.Windows.Input;


public interface IAsyncCommand<T> : ICommand
{
	Task ExecuteAsync(T parameter);
	bool CanExecute(T parameter);
}
