/*
 * Online is 0 and the default value; Offline is 1.
 */
namespace ralveria;

public enum ConnectivityState
{
    Online = 0,
    Offline = 1,
}
