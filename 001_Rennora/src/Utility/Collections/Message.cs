/*
 * Records one message with text, severity, source, stack trace and a time stamped at creation.
 * Assigning Exception copies its source, message and stack trace and sets severity to Error;
 * assigning null resets them to empty strings and Information. Exception is kept out of XML, so
 * only the copied fields serialize.
 */
using System;
using System.Xml.Serialization;
using Rennora.Utility.Collections;

namespace Rennora.Utility.Collections
{
	public class Message
	{
		private Exception _exception;
		private Severity _severity;
		private DateTime _time = DateTime.Now;
		private string _source = "";
		private string _text = "";
		private string _stackTrace = "";
	
		public Message()
		{
		}

		/// <summary>
		/// Text-only messages default to Information severity.
		/// </summary>
		public Message(string text) : this(text, Severity.Information)
		{
		}

		public Message(string text, Severity severity) 
		{
			Text = text;
			Severity = severity;
		}

		public Message(Exception exception)
		{
			Exception = exception;
		}

		public DateTime Time
		{
			get {return _time;}
			set {_time = value;}
		}

		public Severity Severity
		{
			get {return _severity;}
			set {_severity = value;}
		}

		public string Source
		{
			get {return _source;}
			set {_source = value;}
		}

		public string Text
		{
			get {return _text;}
			set {_text = value;}
		}

		public string StackTrace
		{
			get {return _stackTrace;}
			set {_stackTrace = value;}
		}

        [XmlIgnore]
		public Exception Exception
		{
			get {return _exception;}
			set 
			{
				// Setting Exception overwrites any text or severity set before.
				_exception = value;

				if(_exception == null) 
				{
					this.Source = "";
					this.Text = "";
					this.StackTrace = "";
					this.Severity = Severity.Information;
				}
				else 
				{
					this.Source = _exception.Source;
					this.Text = _exception.Message;
					this.StackTrace = _exception.StackTrace;
					this.Severity = Severity.Error;
				}
			}
		}
	}
}
