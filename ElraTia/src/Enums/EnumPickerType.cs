/*
 * Lists three picker kinds with implicit values: BusinessLine 0, Branch 1 and Category 2.
 */
namespace ElraTia.Enums
{
    public enum EnumPickerType
    {
        BusinessLine,
        Branch,
        Category
    }
}
