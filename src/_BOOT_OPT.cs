/*
 * Selects between a normal start and a forced overwrite start.
 */
namespace HDM330Downloader
{
    public enum _BOOT_OPT
    {
        _NORMAL_START,
        _FORCE_OVERWRITE
    }
}
