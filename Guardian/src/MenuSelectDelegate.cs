/*
 * A parameterless void callback, so menu selections pass no data.
 */
namespace Guardian
{
    public delegate void MenuSelectDelegate();
}
