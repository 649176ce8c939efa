// Stand-in for the platform assembly Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager:
// the memory manager service interfaces. No such service runs here; the display code then uses
// its own managed arrays.
using System;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
	/// <summary>
	/// Memory manager with a default allocation policy.
	/// </summary>
	public interface IMemoryManager
	{
		object DefaultPolicy { get; set; }
	}

	/// <summary>
	/// Memory manager with policies, named budgets and a primitive array factory.
	/// </summary>
	public interface IMemoryManagerEx : IMemoryManager
	{
		bool PrimitiveArrayFactoryEnabled { get; set; }
		object CreatePolicy(int policy, int option);
		void CreateBudget(string budgetId, long size, bool enforced);
		long GetBudget(string budgetId);
	}

	/// <summary>
	/// Pool of primitive arrays.
	/// </summary>
	public interface IArrayFactory
	{
		bool Enabled { get; set; }
		Array GetArray(long size, Type elementType);
		void PutArray(Array array);
	}

	/// <summary>
	/// Array of primitive elements held by the memory manager.
	/// </summary>
	public interface IPrimitiveArray
	{
		int NumberOfElements { get; }
	}

	/// <summary>
	/// Primitive array that wraps a managed array.
	/// </summary>
	public interface IPrimitiveArrayEx : IPrimitiveArray
	{
		Array UnwrapArray();
	}
}
