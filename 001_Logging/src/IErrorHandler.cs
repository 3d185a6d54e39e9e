/*
 * Declares one method that receives an exception to handle.
 */
using System;
using System.Windows;

public interface IErrorHandler
{
	void HandleError(Exception ex);
}
