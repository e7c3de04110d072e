/*
 * Serializable abstract base whose only state is a list of element headers.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable]
	public abstract class PartialPool
	{
		public List<EdElemHeader> partialHeaders = new List<EdElemHeader>();
	}
}
