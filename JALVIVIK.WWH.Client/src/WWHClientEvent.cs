/*
 * Defines the event arguments that WWHEngine raises. WWHStatusChangedEventArg carries a status
 * change with its new and old values. WWHFunctionEventArg carries the action, key and val1
 * parameter of one server instruction, which are passed to the function callback handler.
 */
using System;

namespace JALVIVIK.WWH.Client
{
	public class WWHStatusChangedEventArg : EventArgs
	{
		private WWHStatus newStatus;
		private WWHStatus oldStatus;

		public WWHStatusChangedEventArg(WWHStatus newStatus, WWHStatus oldStatus)
		{
			this.newStatus = newStatus;
			this.oldStatus = oldStatus;
		}

		public WWHStatus NewStatus
		{
			get
			{
				return newStatus;
			}
		}

		public WWHStatus OldStatus
		{
			get
			{
				return oldStatus;
			}
		}
	}

	/// <summary>
	/// The parameter comes from the val1 field of the server entry; its other values are not passed
	/// on.
	/// </summary>
	public class WWHFunctionEventArg : EventArgs
	{
		private string action = "";
		private string key = "";
		private string parameter = "";

		public WWHFunctionEventArg(string action, string key, string parameter)
		{
			this.action = action;
			this.key = key;
			this.parameter = parameter;
		}

		public string Action
		{
			get
			{
				return action;
			}
		}

		public string Key
		{
			get
			{
				return key;
			}
		}

		public string Parameter
		{
			get
			{
				return parameter;
			}
		}
	}
}
