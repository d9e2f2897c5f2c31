/*
 * Promotion a product belongs to, given by id and short name.
 */
namespace GuestMobileApp.Model
{
    public class PromotionRelation
    {
        public string ShortName { get; set; }

        public long Id { get; set; }
    }
}
