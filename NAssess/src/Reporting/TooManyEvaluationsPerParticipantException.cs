/*
 * Exception with an empty and a message constructor, marked Serializable so instances can be
 * serialized.
 */
using System;
using NAssess.Reporting;

namespace NAssess.Reporting
{
	[Serializable]
	public class TooManyEvaluationsPerParticipantException : ApplicationException
	{					
		public TooManyEvaluationsPerParticipantException() : base()
		{}
		
		public TooManyEvaluationsPerParticipantException(string message) : base(message)
		{}
	}
}
