/*
 * Holds the fields of a feedback request and reports, per field, whether it is filled in, so a
 * data-bound form can show errors. Each property setter raises a change event only when the value
 * actually changes. Raising any event switches validation on, after which the string indexer
 * returns a message for each empty required field. Name and Email are required only when Anonymous
 * is false, and Email must also parse as a mail address.
 */
namespace Ralsalio.Feedback
{
  public class Request : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
  {
    /// <summary>
    /// Starts false so a fresh form shows no errors until a property changes or Validate is called.
    /// </summary>
    private bool mValidationEnabled = false;
    public bool ValidationEnabled { get { return mValidationEnabled; } set { if (mValidationEnabled != value) { mValidationEnabled = value; OnPropertyChanged("ValidationEnabled"); } } }
    private string mSubject;
    public string Subject { get { return mSubject; }
      set { if (mSubject != value) { mSubject = value; OnPropertyChanged("Subject"); } } }

    private string mDescription;
    public string Description { get { return mDescription; }
      set { if (mDescription != value) { mDescription = value; OnPropertyChanged(@"Description"); } } }

    private string mApiCategory;
    public string ApiCategory { get { return mApiCategory; }
      set { if (mApiCategory != value) { mApiCategory = value; OnPropertyChanged("ApiCategory"); } } }

    private string mRalsalioProduct;
    public string RalsalioProduct { get { return mRalsalioProduct; }
      set { if (mRalsalioProduct != value) { mRalsalioProduct = value; OnPropertyChanged("RalsalioProduct"); } } }

    private string mRalsalioVersion;
    public string RalsalioVersion { get { return mRalsalioVersion; }
      set { if (mRalsalioVersion != value) { mRalsalioVersion = value; OnPropertyChanged("RalsalioVersion"); } } }

    private bool mAnonymous = true;
    public bool Anonymous {
      get { return mAnonymous; }
      // Switching back to anonymous re-raises Name and Email so bound controls re-query the
      // indexer, which then returns no error for them.
      set { if (mAnonymous != value) { mAnonymous = value; OnPropertyChanged("Anonymous"); if (Anonymous) { OnPropertyChanged("Name"); ; OnPropertyChanged("Email"); } } }
    }

    private string mName;
    public string Name { get { return mName; }
      set { if (mName != value) { mName = value; OnPropertyChanged("Name"); } } }

    private string mEmail;
    public string Email { get { return mEmail; }
      set { if (mEmail != value) { mEmail = value; OnPropertyChanged("Email"); } } }

    /// <summary> Property Changed event </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Turning validation on here means the first real change also raises "ValidationEnabled"
    /// before its own event; the inner call finds the flag already true and does not recurse
    /// further.
    /// </summary>
    protected void OnPropertyChanged(string Name)
    {
      ValidationEnabled = true;
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(Name));
    }

    public void Validate()
    {
      // A null property name tells listeners that all properties changed, so every bound field
      // re-reads its error, and validation is enabled even if nothing was edited.
      OnPropertyChanged(null);
    }


    public string Error
    {
      get
      {
        // No object-level error is reported; all messages come from the indexer.
        return null;
      }
    }

    public string this[string FieldName]
    {
      get 
      {
        string ErrorMessage = string.Empty;

        // An empty string means no error, the same value returned for valid fields and for unknown
        // field names.
        if (!ValidationEnabled)
          return ErrorMessage;

        switch (FieldName)
        {
          case "Subject":
            if (string.IsNullOrEmpty(Subject)) ErrorMessage = "Please enter a Subject"; break;

          case "Description":
            if (string.IsNullOrEmpty(Description)) ErrorMessage = "Please enter a Description"; break;

          case "ApiCategory":
            if (string.IsNullOrEmpty(ApiCategory)) ErrorMessage = "Please choose a Category"; break;

          case "RalsalioProduct":
            if (string.IsNullOrEmpty(RalsalioProduct)) ErrorMessage = "Please choose an Ralsalio Product"; break;

          case "RalsalioVersion":
            if (string.IsNullOrEmpty(RalsalioVersion)) ErrorMessage = "Please choose an Ralsalio Version"; break;

          case "Name":
            if (!Anonymous && string.IsNullOrEmpty(Name)) ErrorMessage = "Please enter a Name"; break;

          case "Email":
            if(!Anonymous)
            {
              if (string.IsNullOrEmpty(Email)) ErrorMessage = "Please enter an Email address";
              else
              {
                try
                {
                  // The parsed address is discarded; only whether the constructor throws matters,
                  // e.g. "abc" raises FormatException.
                  System.Net.Mail.MailAddress Address = new System.Net.Mail.MailAddress(Email);
                }
                catch (System.FormatException)
                {
                  ErrorMessage = "Email address is in incorrect format";
                }
              }
            } break;
        }

        return ErrorMessage;
      }
    }
  }
}
