/*
 * Plain holder for an agent's short code and first and last names.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class Agent
    {
        public string ShortCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
