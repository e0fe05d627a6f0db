/*
 * Exception for pipe failures; every instance has Source set to "Pipe".
 */
using System;

namespace Dallerex.DesktopSqlCe
{
	public class PipeException : ApplicationException
	{
		public PipeException(string strMessage) : base(strMessage)
		{
			Source = "Pipe";
		}
	}
}
