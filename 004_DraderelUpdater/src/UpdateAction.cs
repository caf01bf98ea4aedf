/*
 * Declares a parameterless delegate type with no return value.
 */
namespace Draderel.Updater
{
    internal delegate void UpdateAction();
}
