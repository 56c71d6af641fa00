using System;
namespace DalleRex.Reporting
{
	/// <summary>
	/// An ReportException instance is thrown by a report object when an error occur inside the object. 
	/// </summary>
	public class ReportException:System.ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the ReportException class with its message string set to the given message. 
		/// </summary>
		/// <param name="astrMessage">The error message that explains the reason for the exception.</param>
		public ReportException(string astrMessage):base(astrMessage)
		{
		}
		/// <summary>
		/// Initializes a new instance of the ReportException class with a specified error message and a reference to the inner exception that is the cause of this exception. 
		/// </summary>
		/// <param name="astrMessage">The error message that explains the reason for the exception.</param>
		/// <param name="ainnerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception. </param>
		public ReportException(string astrMessage,Exception ainnerException):base(astrMessage,ainnerException)
		{
		}
	}
}
