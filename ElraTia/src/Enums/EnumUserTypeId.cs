/*
 * Numbers user types from 1: Ambassador 1, Customer 2, Coworker 3 and Guest 4. No member has the
 * value 0.
 */
namespace ElraTia.Enums
{
    public enum EnumUserTypeId
    {
        Ambassador = 1,
        Customer,
        Coworker,
        Guest
    }
}
