/*
 * Declares one parameterless, no-result method for an implementer's background work.
 */
using System.Windows;

public interface IBackgroundWorkerHelper
{
	void BackgroundWorker_MainWork_BackgroundThread();
}
