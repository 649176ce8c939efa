using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	/// <summary>
	/// Summary description for IppCpuType.
	/// </summary>
	public enum IppCpuType
	{
		/// <summary>
		/// Values mirror the native IPP CPU codes and are compared against native results, so they
		/// must not be renumbered.
		/// </summary>
		ippCpuUnknown    = 0,
		ippCpuPP         = 1,    /* Pentium(R) processor                 */
		ippCpuPMX        = 2,    /* Pentium(R) processor with MMX(TM)    */
		ippCpuPPR        = 3,    /* Pentium(R) Pro processor             */
		ippCpuPII        = 4,    /* Pentium(R) II processor              */
		ippCpuPIII       = 5,    /* Pentium(R) III processor             */
		ippCpuP4         = 6,    /* Pentium(R) 4 processor               */
		ippCpuP4HT       = 7,    /* Pentium(R) 4 Processor with HT       */
		ippCpuP4HT2      = 8,    /* Pentium(R) 4 Processor with HT Technology and SSE3              */ 
		ippCpuCentrino   = 9,    /* Pentium(R) M processor               */
		ippCpuCoreSolo   = 10,   /* Core(TM) Solo processor              */
		ippCpuCoreDuo    = 11,   /* Core(TM) Duo processor               */
		ippCpuITP        = 16,   /* Intel(REG) Itanium(TM) processor     */
		ippCpuITP2       = 17,   /* Itanium(R) 2 processor with 3M L3    */
		ippCpuEM64T      = 32,   /* Intel(R) Extended Memory 64 Technology */
		ippCpuC2D        = 33,   /* Intel(R) Core(TM) 2 Duo processor    */
		ippCpuC2Q        = 34,   /* Intel(R) Core(TM) 2 Quad processor   */
		ippCpuPenryn     = 35,   /* Intel(R) Core(TM) 2 processor based on Enhanced Intel Core(TM) microarchitecture   */
		ippCpuBonnell    = 36,   /* Intel(R) Atom(TM) processor */
		ippCpuNehalem    = 37,
		ippCpuNext       = 38,   /* platform code name */
		/// <summary>
		/// Values from 64 onward name instruction set support rather than a processor model.
		/// </summary>
		ippCpuSSE        = 64,   /* Processor supports Intel(R) Streaming SIMD Extensions instructions */
		ippCpuSSE2       = 65,   /* Processor supports Intel(R) Streaming SIMD Extensions 2 instructions */
		ippCpuSSE3       = 66,   /* Processor supports Intel(R) Streaming SIMD Extensions 3 instructions */
		ippCpuSSSE3      = 67,
		ippCpuSSE41      = 68,
		ippCpuSSE42      = 69,
		/// <summary>
		/// 96 marks a 64-bit platform, not a specific processor generation.
		/// </summary>
		ippCpuX8664      = 96    /* 64-bit platform, supports EM64T and SSE2, SSE3 instructions */
	}
}
