/*
 * Device selection steps, from None through Select and Selecting to Selected or NoneSelected.
 */
namespace Guardian
{
    public enum DeviceSelectState
    {
        None,
        Select,
        Selecting,
        Selected,
        NoneSelected,
    }
}
