/* Stand-in for user32.dll, the one Windows call that DeviceMonitor makes.
 * Mono has no RegisterDeviceNotification, and no Windows device notices exist here, so it
 * registers nothing and returns a non-null handle as the real call does on success.
 * Built by stubs/sandbox as libuser32.so, where Mono's DllImport("user32.dll") finds it. */
#include <stdint.h>

void *RegisterDeviceNotification(void *recipient, void *filter, uint32_t flags)
{
    static int registration;
    (void)recipient;
    (void)filter;
    (void)flags;
    return &registration;
}
