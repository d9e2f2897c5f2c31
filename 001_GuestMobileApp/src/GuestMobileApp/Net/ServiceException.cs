/*
 * Data types for error bodies returned by the service: a generic error, an API error with a code
 * and an optional cause, and a list of validation errors that can be turned into one message for
 * the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GuestMobileApp.Net
{
	public class ServiceException
	{
		public long Timestamp { get; set; }
		public int Status { get; set; }
		public string Error { get; set; }
		public string Exception { get; set; }
		public string Message { get; set; }
		public string Path { get; set; }
	}

	public class ExceptionMessage
	{
		public string Code { get; set; }
		public string Message { get; set; }
	}

	public class ApiExceptionMessage
	{
		/// <summary>
		/// With Required.Always, Json.NET deserialization fails when "code" is missing or null.
		/// </summary>
		[Newtonsoft.Json.JsonPropertyAttribute(Required = Newtonsoft.Json.Required.Always)]
		public string Code { get; set; }
		public string Message { get; set; }
		public ExceptionMessage Cause { get; set; }
	}

	/// <summary>
	/// This class represents a single validation error.
	/// </summary>
	public class ValidationError
	{
		public string Entity { get; set; }
		public string Message { get; set; }
		public string InvalidValue { get; set; }
		public string Property { get; set; }
		public string DefaultMessage { get; set; }
		public string ObjectName { get; set; }
		public string Field { get; set; }
		public string RejectedValue { get; set; }
		public bool BindingFailure { get; set; }
		public string Code { get; set; }


		/// <summary>
		/// Prefers Message, falls back to DefaultMessage, and returns an empty string rather than
		/// null when both are null or empty.
		/// </summary>
		public string GetMessage()
		{
			if (String.IsNullOrEmpty(Message) && String.IsNullOrEmpty(DefaultMessage))
			{
				return "";
			}

			if (!String.IsNullOrEmpty(Message))
			{
				return Message;
			}

			return DefaultMessage;
		}
	}

	public class ValidationErrors
	{
		/// <summary>
		/// Starts as an empty list, but it is a public field and can be set to null, which
		/// HasErrors also handles.
		/// </summary>
		public List<ValidationError> Errors = new List<ValidationError>();

		public bool HasErrors()
		{
			return Errors != null && Errors.Count > 0;
		}

		/// <summary>
		/// No errors gives "", a single error gives its bare message, and several are bulleted one
		/// per line; for example errors "A" and "B" give "• A\n• B".
		/// </summary>
		public override string ToString()
		{
			if (!HasErrors())
			{
				return "";
			}

			if (Errors.Count == 1)
			{
				return Errors.First().GetMessage();
			}

			var errorStrings = new List<string>();
			foreach (ValidationError error in Errors)
			{
				errorStrings.Add("• " + error.GetMessage());
			}
			return String.Join("\n", errorStrings);
		}
	}
}
