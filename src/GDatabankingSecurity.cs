/*
 * Wraps a native library for signing, encrypting and decrypting message bytes, together with its
 * initialize, login and shutdown steps. Two instance flags record which setup steps have
 * succeeded, so each step runs at most once and Dispose undoes it by logging out of slot 0 and
 * then finalizing the API. The message methods do not check these flags. Every native return code
 * goes through CheckReturnCode, which throws a GException carrying the library's own error text.
 * Each public method then wraps any failure into its own GException code.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using Telvovio.General;
using Telvovio.Security.Service;

namespace Telvovio.Int.Server
{
    public class GDatabankingSecurity : IDisposable, IGObject
    {
        private static System.Reflection.Assembly ThisAssembly { get { return typeof(GDatabankingSecurity).Assembly; } }
        /// <summary>
        /// Property type passed to WSS_GetProperty in CheckReturnCode to read the library's last
        /// error text.
        /// </summary>
        private const uint WSS_PROPERTY_TYPE_LAST_ERROR = 2;
        /// <summary>
        /// Flag value passed on both EncryptMessage calls, so the sizing call and the filling call
        /// use the same flags.
        /// </summary>
        private const uint WSS_ENCRYPTION_FLAGS_BODY_FIRST_NODE_CONTENT = 3;

        [DllImport("mp_wss_p11.dll")]
        private static extern uint WSS_InitializeAPI(IntPtr unused);

        [DllImport("mp_wss_p11.dll")]
        private static extern void WSS_FinalizeAPI();

        [DllImport("mp_wss_p11.dll")]
        private static extern IntPtr WSS_GetErrorMessage(uint errorCode);

        /// <summary>
        /// CheckReturnCode uses this in two passes: with a null buffer, the needed length comes
        /// back in bufferLength[0]; with a buffer, the buffer is filled and bufferLength[0] holds
        /// the length used.
        /// </summary>
        [DllImport("mp_wss_p11.dll")]
        private static extern uint WSS_GetProperty(uint propertyType, uint propertyId, [MarshalAs(UnmanagedType.LPArray)] uint[] bufferLength, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer);

        [DllImport("mp_wss_p11.dll")]
        private static extern uint WSS_Login(uint slot, string pin);

        [DllImport("mp_wss_p11.dll")]
        private static extern uint WSS_Logout(uint slot);

        [DllImport("mp_wss_p11.dll")]
        private static extern bool WSS_LoginStatus(uint slotId);

        /// <summary>
        /// Lengths the native side reports back are passed as one-element uint arrays, so a value
        /// can be written through the marshalled pointer.
        /// </summary>
        [DllImport("mp_wss_p11.dll")]
        private static extern uint WSS_SignMessage(
            uint certType,
            uint certId,
            uint inputMessageLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] inputMessage,
            [MarshalAs(UnmanagedType.LPArray)] uint[] outputMessageLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] outputMessage,
            uint flags);

        [DllImport("mp_wss_p11.dll")]
        private static extern uint WSS_EncryptMessage(
            uint certificateLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] certificate,
            uint inputMessageLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] inputMessage,
            [MarshalAs(UnmanagedType.LPArray)] uint[] encryptedMessageLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] encryptedMessage,
            uint flags);

        [DllImport("mp_wss_p11.dll")]
        private static extern uint WSS_DecryptMessage(
            uint inputMessageLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] inputMessage,
            [MarshalAs(UnmanagedType.LPArray)] uint[] decryptedMessageLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] decryptedMessage,
            [MarshalAs(UnmanagedType.LPArray)] uint[] certificateLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] certificate,
            uint flags);
        
        /// <summary>
        /// Set only after WSS_InitializeAPI succeeds, and cleared by Dispose just before
        /// WSS_FinalizeAPI.
        /// </summary>
        private bool m_bInitialized = false;
        /// <summary>
        /// Set only after WSS_Login succeeds, and tells Dispose that slot 0 must be logged out.
        /// </summary>
        private bool m_bAuthorized = false;

        public GDatabankingSecurity()
        {
        }

        /// <summary>
        /// Finalizer path: runs the same cleanup as Dispose, so the native session is released even
        /// if Dispose is never called.
        /// </summary>
        ~GDatabankingSecurity()
        {
            Dispose(false);
        }

        /// <summary>
        /// Logout comes before finalizing the API. Each flag is cleared before its native call, so
        /// a second Dispose never repeats the call. All exceptions are swallowed so that cleanup,
        /// including from the finalizer, never throws. The disposing argument does not change what
        /// is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (m_bAuthorized)
                {
                    m_bAuthorized = false;
                    GDatabankingSecurity.WSS_Logout(0);
                }

                if (m_bInitialized)
                {
                    m_bInitialized = false;
                    GDatabankingSecurity.WSS_FinalizeAPI();
                }
            }
            catch { }
        }

        public void Initialize()
        {
            try
            {
                if (!m_bInitialized)
                {
                    // A return of 512 triggers exactly one retry. A second 512 raises
                    // GArgumentException, which the catch below wraps like any other failure.
                    uint returnCode = GDatabankingSecurity.WSS_InitializeAPI(IntPtr.Zero);
                    if (returnCode == 512)
                    {
                        returnCode = GDatabankingSecurity.WSS_InitializeAPI(IntPtr.Zero);
                        if (returnCode == 512)
                            throw new GArgumentException(23200074, ThisAssembly);
                    }
                    // Any other non-zero code throws here and the flag stays false, so a later
                    // call starts again from the beginning.
                    CheckReturnCode(returnCode);
                    m_bInitialized = true;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the GArgumentException above and CheckReturnCode's
                // GException, surfaces as error 23200073 with the cause as the inner exception.
                throw new GException(23200073, ThisAssembly, ex);
            }
        }

        public void Login()
        {
            try
            {
                if (!m_bAuthorized)
                {
                    // Logs into slot 0, the same slot Dispose logs out of. After the first success
                    // the flag turns repeated calls into no-ops.
                    uint returnCode = GDatabankingSecurity.WSS_Login(0, string.Empty);

                    CheckReturnCode(returnCode);
                    m_bAuthorized = true;
                }
            }
            catch (Exception ex)
            {
                throw new GException(23200075, ThisAssembly, ex);
            }
        }

        /// <summary>
        /// The ref array is replaced with the signed output, not changed in place. The first call
        /// passes a null output buffer to learn the needed size in messageLength[0]; the second
        /// call fills a buffer of that size. EncryptMessage and DecryptMessage use the same
        /// pattern.
        /// </summary>
        public void SignMessage(ref byte[] message)
        {
            try
            {
                uint[] messageLength = new uint[] { 0 };
                uint returnCode = GDatabankingSecurity.WSS_SignMessage(0, 0, (uint)message.Length, message, messageLength, null, 0);
                // If the sizing call succeeds but reports length 0, CheckReturnCode(0) does
                // nothing and message is left unchanged. A non-zero code throws instead.
                if (returnCode == 0 && messageLength[0] > 0)
                {
                    byte[] messageOri = new byte[messageLength[0]];
                    returnCode = GDatabankingSecurity.WSS_SignMessage(0, 0, (uint)message.Length, message, messageLength, messageOri, 0);

                    CheckReturnCode(returnCode);
                    // The result is cut to the length the second call wrote back, not the size
                    // allocated from the first call.
                    message = new byte[messageLength[0]];
                    Array.Copy(messageOri, message, message.Length);
                }
                else
                    CheckReturnCode(returnCode);
            }
            catch (Exception ex)
            {
                throw new GException(23200076, ThisAssembly, ex);
            }
        }

        public void EncryptMessage(GCertificate certificate, ref byte[] message)
        {
            try
            {
                // The null check is inside the try, so it also surfaces as error 23200078.
                if (certificate == null)
                    throw new GArgumentNullException(23200080);

                uint[] messageLength = new uint[] { 0 };
                // certificate.RawData is read again on each call and passed with its length on
                // both calls.
                uint returnCode = GDatabankingSecurity.WSS_EncryptMessage((uint)certificate.RawData.Length, certificate.RawData, (uint)message.Length, message, messageLength, null, GDatabankingSecurity.WSS_ENCRYPTION_FLAGS_BODY_FIRST_NODE_CONTENT);
                if (returnCode == 0 && messageLength[0] > 0)
                {
                    byte[] messageOri = new byte[messageLength[0]];
                    returnCode = GDatabankingSecurity.WSS_EncryptMessage((uint)certificate.RawData.Length, certificate.RawData, (uint)message.Length, message, messageLength, messageOri, GDatabankingSecurity.WSS_ENCRYPTION_FLAGS_BODY_FIRST_NODE_CONTENT);

                    CheckReturnCode(returnCode);
                    message = new byte[messageLength[0]];
                    Array.Copy(messageOri, message, message.Length);
                }
                else
                    CheckReturnCode(returnCode);
            }
            catch (Exception ex)
            {
                throw new GException(23200078, ThisAssembly, ex);
            }
        }

        public void DecryptMessage(ref byte[] message)
        {
            try
            {
                uint[] messageLength = new uint[] { 0 };
                uint[] certificateLength = new uint[] { 0 };
                // The sizing call also gets a one-element certificate length array, but no
                // certificate buffer.
                uint returnCode = GDatabankingSecurity.WSS_DecryptMessage((uint)message.Length, message, messageLength, null, certificateLength, null, 0);
                if (returnCode == 0 && messageLength[0] > 0)
                {
                    byte[] messageOri = new byte[messageLength[0]];
                    // The certificate length is reset before the filling call and the certificate
                    // buffer stays null, so only the decrypted message is retrieved.
                    certificateLength[0] = 0;
                    returnCode = GDatabankingSecurity.WSS_DecryptMessage((uint)message.Length, message, messageLength, messageOri, certificateLength, null, 0);

                    CheckReturnCode(returnCode);
                    message = new byte[messageLength[0]];
                    Array.Copy(messageOri, message, message.Length);
                }
                else
                    CheckReturnCode(returnCode);
            }
            catch (Exception ex)
            {
                throw new GException(23200079, ThisAssembly, ex);
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after cleanup keeps the finalizer from running it a second
            // time.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Bezpecnost Implementace

        /// <summary>
        /// Does nothing for code 0; any other code always throws. The text comes from two sources,
        /// WSS_GetErrorMessage and the last-error property. If both are empty, a resource text with
        /// the code is used; if only one is set, it is used alone; if both are set, they are joined
        /// by a newline.
        /// </summary>
        private void CheckReturnCode(uint errorCode)
        {
            if (errorCode != 0)
            {
                string errorMessage = string.Empty;
                try
                {
                    IntPtr pIntPtr = GDatabankingSecurity.WSS_GetErrorMessage(errorCode);
                    if (pIntPtr != IntPtr.Zero)
                    {
                        // PtrToStringAnsi reads the native string up to its terminating zero.
                        errorMessage = Marshal.PtrToStringAnsi(pIntPtr);
                        if (errorMessage == null)
                            errorMessage = string.Empty;
                    }
                    string errorPropertyMessage = string.Empty;
                    uint[] bufferLength = new uint[] { 0 };
                    if (GDatabankingSecurity.WSS_GetProperty(WSS_PROPERTY_TYPE_LAST_ERROR, 0, bufferLength, null) == 0 && bufferLength[0] > 0)
                    {
                        byte[] buffer = new byte[bufferLength[0]];
                        // The last byte of the reported length is dropped, so a length of 1 gives
                        // no text. For example, a reported length of 6 decodes 5 bytes with the
                        // system default encoding.
                        if (GDatabankingSecurity.WSS_GetProperty(WSS_PROPERTY_TYPE_LAST_ERROR, 0, bufferLength, buffer) == 0 && bufferLength[0] > 1)
                        {
                            errorPropertyMessage = System.Text.Encoding.Default.GetString(buffer, 0, (int)bufferLength[0] - 1);
                            if (errorPropertyMessage == null)
                                errorPropertyMessage = string.Empty;
                        }
                    }

                    if (errorMessage == string.Empty)
                    {
                        if (errorPropertyMessage == string.Empty)
                            errorMessage = GResources.GetResourceText(ThisAssembly, 23230001, errorCode);
                        else
                            errorMessage = errorPropertyMessage;
                    }
                    else
                    {
                        if (errorPropertyMessage != string.Empty)
                            errorMessage = string.Format("{0}{1}{2}", errorMessage, System.Environment.NewLine, errorPropertyMessage);
                    }
                }
                catch (Exception ex)
                {
                    // If building the text itself fails, the original code is reported under
                    // 23200071 instead.
                    throw new GException(23200071, ThisAssembly, ex, errorCode);
                }
                // This throw sits outside the try, so the catch above never rewraps it.
                throw new GException(23200072, 23200007, ThisAssembly, errorMessage);
            }
        }
        #endregion
    }
}
