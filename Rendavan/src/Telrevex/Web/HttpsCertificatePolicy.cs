using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Telrevex.Web
{
	/// <summary>
	/// This class implements a customized certificate policy for
	/// verifying against a SSL certificate.
	///
	/// To use the class, you need to instantiated it, then direct the framework to using it. 
	/// </summary>
	public class HttpsCertificatePolicy : System.Net.ICertificatePolicy
	{
		/// <summary>
		/// WinTrust status values (HRESULTs) passed as certificateProblem; Valid is 0.
		/// </summary>
		public enum CertificateProblem : uint
		{
			Valid					=	0x00000000,
			Expired					=	0x800B0101,		// 	The certificate has expired or is not yet valid.	
			ValidityPeriodNesting	=	0x800B0102,		// 	The validity periods of the certification chain do not nest correctly.	
			Role					=	0x800B0103,		// 	The certificate is being used for a different purpose than its inten- ded use.	
			PathLenConst			=	0x800B0104,		// 	A path length constraint in the certification chain has been viola- ted.	
			Critical				=	0x800B0105,		// 	A critical certificate extension was not recognized as valid or supported.	
			Purpose					=	0x800B0106,		// 	This certificate can not be used for the intended purpose.	
			IssuerChaining			=	0x800B0107,		// 	The issuer chaining is wrong.	
			Malformed				=	0x800B0108,		// 	A certificate is malformed.	
			UntrustedRoot			=	0x800B0109,		// 	The certificate does not chain through to a trusted root.	
			Chaining				=	0x800B010A,		// 	A certification chain could not be built.	
			Revoked					=	0x800B010C,		// 	The certificate is revoked.	
			UntrustedTestRoot		=	0x800B010D,		// 	The root certificate is untrusted for testing.	
			RevocationFailure		=	0x800B010E,		// 	The revocation function failed to execute.	
			CnNoMatch				=	0x800B010F,		// 	The certificate's CN name does not match the passed value.	
			WrongUsage				=	0x800B0110,		// 	The certificate does not allow the intended use.	
			UntrustedCa				=	0x800B0112,		// 	The Certificate Authority is untrusted.	
			InvalidPolicy			=	0x800B0113,		// 	An invalid policy is set for the certificate.	
			InvalidName				=	0x800B0114		// 	An invalid name is set for the certificate.	
		}

		/// <summary>
		/// Accepts the remote certificate only if it was validated without problems.
		/// </summary>
		/// <param name="srvPoint">the servicepoint related to the remote site</param>
		/// <param name="certificate"> The X.509 certificate supplied by the remote site for authentication. </param>
		/// <param name="request"> The WebRequest associated with the transaction. </param>
		/// <param name="certificateProblem"> A bitmap that describes the errors that occurred while validating
		///	the certificate, as defined by the CERT_OVERALL_STATUS structure
		///	and the WinTrustStatus constants. </param>
		/// <returns> true if acceptable; otherwise, false. </returns>
		public bool CheckValidationResult(ServicePoint srvPoint, 
			X509Certificate certificate, 
			WebRequest request,
			int certificateProblem)
		{
			///
			/// Only a certificate without problems is acceptable.
			///
			if ( ((CertificateProblem)certificateProblem) == CertificateProblem.Valid )
				return true;
			else
				return false;
		}
	}
}
