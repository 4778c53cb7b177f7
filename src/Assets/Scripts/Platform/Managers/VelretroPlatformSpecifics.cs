// The Velretro build has no store service to sign in to: it plays, saves and unlocks as the DRM-free build does.
public class VelretroPlatformSpecifics : DRMFreePlatformSpecifics
{
}
