/*
 * Extends ModuleLoadException with a second, nested exception kept beside the usual inner
 * exception. The nested exception lives in one field, is written to and read back from
 * serialization data under the key "NestedException", and is printed by ToString in its own
 * delimited block after the primary one.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// Rebuilds the exception from serialized data and expects the "NestedException" entry that
		/// GetObjectData writes; SerializationInfo.GetValue throws if that entry is absent.
		/// </summary>
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			string name = "NestedException";
			Type typeFromHandle = typeof(Exception);
			this.NestedException = (Exception)info.GetValue(name, typeFromHandle);
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		public Exception NestedException
		{
			get
			{
				return this._nestedException;
			}
			set
			{
				this._nestedException = value;
			}
		}

		/// <summary>
		/// A null inner exception, nested exception or message becomes an empty string, so both
		/// delimited blocks still appear, just empty.
		/// </summary>
		public override string ToString()
		{
			string text2;
			string text;
			string str;
			if (this.InnerException != null)
			{
				text = this.InnerException.ToString();
			}
			else
			{
				text = string.Empty;
			}
			if (this.NestedException != null)
			{
				text2 = this.NestedException.ToString();
			}
			else
			{
				text2 = string.Empty;
			}
			Type type = base.GetType();
			if (this.Message != null)
			{
				str = this.Message;
			}
			else
			{
				str = string.Empty;
			}
			// {0} is the runtime type of this instance, so a subclass prints its own name.
			return string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", new object[]
			{
				type,
				str,
				text,
				text2
			});
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base call stores the standard exception fields first; the nested exception is
			// then added under the same key that the serialization constructor reads.
			base.GetObjectData(info, context);
			Exception nestedException = this.NestedException;
			Type typeFromHandle = typeof(Exception);
			info.AddValue("NestedException", nestedException, typeFromHandle);
		}

		private Exception _nestedException;

		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
	}
}
