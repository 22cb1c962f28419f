/*
 * An empty singleton component with no behaviour.
 */
using Framework;
using Steamworks;

public class SteamInvites : SingletonBehaviour<SteamInvites>
{
}
