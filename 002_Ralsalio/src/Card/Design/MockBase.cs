/*
 * Builds a placeholder card by loading a sample business record's index document, then marking its
 * type as unknown.
 */
#region Using Directives


#endregion

namespace Ralsalio.Card.Design
{
    public class MockBase : Base
    {
        public MockBase() : base()
        {
            Initialise();

            MockBusiness MockDocument = new MockBusiness();
            FromDocument(MockDocument.ToDocument());

            CardType = CardType.Unknown;
        }
    }
}
