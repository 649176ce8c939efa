// Plain stand-in for the Direct3D wrapper assembly Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D:
// its errors. NotAvailableException is what every device or device object creation throws here (no GPU).
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX;

namespace Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D
{
	public class NotAvailableException : DirectXException
	{
		public NotAvailableException() : base("Direct3D is not available: no adapter") { }
	}

	public class DeviceLostException : DirectXException
	{
		public DeviceLostException(string message) : base(message) { }
	}

	public class OutOfVideoMemoryException : DirectXException
	{
		public OutOfVideoMemoryException(string message) : base(message) { }
	}

	public class InvalidCallException : DirectXException
	{
		public InvalidCallException(string message) : base(message) { }
	}
}
