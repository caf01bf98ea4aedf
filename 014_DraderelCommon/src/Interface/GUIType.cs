/*
 * Three input control kinds: Text (0, default), Checkbox and Dropdown.
 */
namespace Draderel.Common.Interface
{
    public enum GUIType
    {
        Text,
        Checkbox,
        Dropdown,
    }
}
