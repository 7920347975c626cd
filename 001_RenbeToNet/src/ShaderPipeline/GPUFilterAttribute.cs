/*
 * Attributes that mark a filter class with a priority index and a filter property as a parameter.
 */
using System;

namespace RenbeTo.Net.ShaderPipeline
{
	public class GPUFilterAttribute : Attribute
	{
		public GPUFilterAttribute(int priorityIndex)
		{
			this.PriorityIndex = priorityIndex;
		}

		public int PriorityIndex
		{
			get;
			private set;
		}
	}

	public class GPUFilterParam : Attribute
	{
		public GPUFilterParam()
		{
		}
	}
}
