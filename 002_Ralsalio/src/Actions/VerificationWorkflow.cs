/*
 * Drives verification of a single card and turns the state stored in its CardEx into values a
 * caller can show: the current exception, its state, a message, and a Warning, Error or Info
 * status. Verify, GetMissingPublicKey and SetRating need a database and act on the same card.
 * SendReport needs the Zendesk client and records in CardEx whether the report went out.
 */
using System;
using System.Net;
using System.Security;
using Ralsalio.Card;
using Ralsalio.Feedback;
using Ralsalio.Sql;
using Ralsalio.Web;
using NLog;

namespace Ralsalio.Actions
{
    public class VerificationWorkflow
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private Ralsalio.Card.Base Base;

        private RalsalioDatabase Database;
        private RalsalioZendesk Zendesk;

        public Exception Exception
        {
            get
            {
                return Base.CardEx == null ? null : Base.CardEx.Exception;
            }
        }

        /// <summary>
        /// The setter does nothing when the card has no CardEx, so setting Working before a first
        /// verification is not recorded.
        /// </summary>
        public ExceptionState ExceptionState
        {
            get
            {
                return Base.CardEx == null ? ExceptionState.None : Base.CardEx.ExceptionState;
            }
            set
            {
                if (Base.CardEx != null)
                {
                    Base.CardEx.ExceptionState = value;
                }
            }
        }

        /// <summary>
        /// True only on the first failed try, as counted in CardEx.Tries.
        /// </summary>
        public bool FirstTimeException
        {
            get
            {
                return (Base.CardEx != null && Base.CardEx.Exception != null && Base.CardEx.Tries == 1);
            }
        }

        /// <summary>
        /// Connection, offline and missing public key errors are returned as their own message; any
        /// other exception gets the general verification prefix. Null when there is no exception.
        /// </summary>
        public string Error
        {
            get
            {
                if(Base.CardEx != null && Base.CardEx.Exception != null)
                {
                    if (Base.CardEx.Exception as InternetConnectionException != null || Base.CardEx.Exception as ServerOfflineException != null)
                    {
                        return Base.CardEx.Exception.Message;
                    }
                    if (Base.CardEx.Exception as MissingPublicKeyException != null)
                    {
                        return Base.CardEx.Exception.Message;
                    }
                    return string.Format("An error occurred during the Card verification process - {0}", Base.CardEx.Exception.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Connection problems rank as Warning; every other exception, including a missing public
        /// key, is Error; no exception is Info.
        /// </summary>
        public string ErrorStatus
        {
            get
            {
                if (Base.CardEx != null && Base.CardEx.Exception != null)
                {
                    if (Base.CardEx.Exception as InternetConnectionException != null || Base.CardEx.Exception as ServerOfflineException != null)
                    {
                        return "Warning";
                    }
                    return "Error";
                }
                return "Info";
            }
        }

        public VerificationWorkflow(Ralsalio.Card.Base Base, RalsalioDatabase Database, RalsalioZendesk Zendesk)
        {
            this.Base = Base;
            this.Database = Database;
            this.Zendesk = Zendesk;
        }

        /// <summary>
        /// Preview cards are never verified and report false.
        /// </summary>
        public bool Verify()
        {
            if (Database == null)
            {
                throw new InvalidOperationException("Database is null");
            }

            if (Base.Audit.IsPreview)
            {
                return false;
            }

            ExceptionState = ExceptionState.Working;
            return Base.Verify(Database);
        }

        /// <summary>
        /// Fetches the online rating only when connected and logged in, loads CardEx on demand, and
        /// saves it only when the rating differs; it returns true only in that case. Rating and
        /// security errors are logged at debug level and yield false; other exceptions reach the
        /// caller.
        /// </summary>
        public bool SetRating()
        {
            if (Database == null)
            {
                throw new InvalidOperationException("Database is null");
            }

            try
            {
                if (NetUtil.IsConnectedToInternet && Service.LoggedIn.GetValueOrDefault())
                {
                    CardEx CardEx = Service.CheckRating(Base.ShortCode);
                    if (Base.CardEx == null)
                    {
                        Base.LoadCardEx(Database);
                    }

                    if (!Base.CardEx.RatingEquals(CardEx))
                    {
                        Base.CardEx.CopyRating(CardEx);
                        Base.SaveCardEx(Database);
                        return true;
                    }
                }
            }
            catch(RatingException ex)
            {
                Log.DebugException(string.Format("Unable to check rating for Card {0}: {1}", Base.CardTitle, ex.Message), ex);
            }
            catch (SecurityException ex)
            {
                Log.DebugException(string.Format("SetRating skipped: {0}", ex.Message), ex);
            }

            return false;
        }

        /// <summary>
        /// Fetches certificates, clears the stored exception so the old failure does not linger,
        /// then verifies the card again.
        /// </summary>
        public void GetMissingPublicKey()
        {
            if (Database == null)
            {
                throw new InvalidOperationException("Database is null");
            }

            ExceptionState = ExceptionState.Working;

            GetCertificatesAction Action = new GetCertificatesAction(Database);
            Action.GetCertificates();

            if (Base.CardEx != null)
            {
                Base.CardEx.Exception = null;
            }
            Base.Verify(Database);
        }

        /// <summary>
        /// A null result from the report call counts as failure: the state becomes ReportFailed and
        /// a WebException is thrown; otherwise the state becomes ReportSent.
        /// </summary>
        public void SendReport(Request Request, Exception Bummer, AppSource AppSource)
        {
            if (Zendesk == null)
            {
                throw new InvalidOperationException("Zendesk is null");
            }

            if (Zendesk.SendAnonymousReport(Request, Bummer, AppSource) == null)
            {
                Base.CardEx.ExceptionState = ExceptionState.ReportFailed;
                throw new WebException("Error sending the report");
            }

            Base.CardEx.ExceptionState = ExceptionState.ReportSent;
        }
    }
}
