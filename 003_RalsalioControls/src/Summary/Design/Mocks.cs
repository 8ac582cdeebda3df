/*
 * Design-time binding descriptions that point at a sample business card. One binds its Address
 * with a heading and an alternate heading; the other binds its formatted first business phone.
 */
namespace Ralsalio.Controls.Summary.Design
{
    public class MockAddress : BindingMeta
    {
        public MockAddress() : base()
        {
            Source = new Ralsalio.Card.Design.MockBusiness();
            Heading = "Business";
            AlternateHeading = "Business Address";
            Path = "Address";
        }
    }
    public class MockPhoneNumber : BindingMeta
    {
        public MockPhoneNumber() : base()
        {
            Source = new Ralsalio.Card.Design.MockBusiness();
            AlternateHeading = "Phone Number";
            Path = "BusinessPhone1Formatted";
        }
    }
}
