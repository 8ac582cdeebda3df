/*
 * Supplies the parts of a client-nonce signed request: a shared auth code fetched from the
 * service, a user string, a random hex nonce and an HMAC-SHA512 signature. CheckAuthCode should
 * succeed before Hash is called, because Hash keys the MAC with the nonce followed by the static
 * AuthCode. AuthCode is shared by all instances, fetched once and then reused.
 */
using System;
using System.Text;
using System.Security;
using NLog;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace Ralsalio.Actions
{
	public class CnonceAction
	{
		/// <summary>
		/// Static, so one successful fetch serves every instance and subclass.
		/// </summary>
		protected static SecureString AuthCode { get; set; }
		private Logger Log = LogManager.GetCurrentClassLogger();
		public CnonceAction()
		{

		}

		protected Boolean CheckAuthCode(SecureString UserId, SecureString Token)
		{
			// The service is asked only when no code is held; a null or empty reply leaves
			// AuthCode unset, and the check below then returns false.
			if (AuthCode == null || AuthCode.Length == 0)
			{
				String TAuthCode = Web.Service.GetSecKey((UserId == null ? (String)null : Util.ToUnsecureString(UserId)), (Token == null ? (String)null : Util.ToUnsecureString(Token)));
				if (!String.IsNullOrEmpty(TAuthCode))
				{
					AuthCode = Util.ToSecureString(TAuthCode);
				}
			}

			if (AuthCode == null || AuthCode.Length == 0)
			{
				Log.Debug("AuthCode failure");
				return false;
			}

			return true;
		}

		protected SecureString User(SecureString UserId, SecureString Token)
		{
			// Plain concatenation of UserId and Token, where a null or empty part adds nothing.
			return Util.ToSecureString(String.Format("{0}{1}", ((UserId == null || UserId.Length == 0) ? "" : Util.ToUnsecureString(UserId)), ((Token == null || Token.Length == 0) ? "" : Util.ToUnsecureString(Token))));
		}

		protected SecureString Cnonce()
		{
			SecureRandom Random = new SecureRandom();
			// Next(70, 250) yields 70 to 249 bytes, so the lowercase hex nonce is 140 to 498
			// characters long.
			Byte[] RandomByteArray = new Byte[Random.Next(70, 250)];
			Random.NextBytes(RandomByteArray);
			return Util.ToSecureString(BitConverter.ToString(RandomByteArray).Replace("-", string.Empty).ToLower());
		}

		protected SecureString Hash(String Data, SecureString Cnonce)
		{
			String ClientKey = String.Format("{0}{1}", ((Cnonce == null || Cnonce.Length == 0) ? "" : Util.ToUnsecureString(Cnonce)), ((AuthCode == null || AuthCode.Length == 0) ? "" : Util.ToUnsecureString(AuthCode)));

			HMac hmac = new HMac(new Sha512Digest());
			ICipherParameters kp = new KeyParameter(Encoding.UTF8.GetBytes(ClientKey));
			hmac.Init(kp);
			var data = Encoding.UTF8.GetBytes(Data);
			hmac.BlockUpdate(data, 0, data.Length);
			var result = new byte[hmac.GetMacSize()];
			hmac.DoFinal(result, 0);

			// SHA-512 gives a 64-byte MAC, which becomes 128 lowercase hex characters.
			return Util.ToSecureString(BitConverter.ToString(result).Replace("-", string.Empty).ToLower());
		}
	}
}
