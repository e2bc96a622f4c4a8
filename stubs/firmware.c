/* Stand-in for kernel32's GetFirmwareType off Windows, built as libfirmware.so: reports UEFI (2)
   when /sys/firmware/efi exists, else BIOS (1), and always succeeds. */
#include <unistd.h>

int GetFirmwareType(int *type)
{
    *type = access("/sys/firmware/efi", F_OK) == 0 ? 2 : 1;
    return 1;
}
