/* Stand-in for AutoCAD Electrical's native AceUtils.dll: sendCommandCIP reports a command's use to the
   customer involvement program, which is not here; it accepts every report. */
#include <stdint.h>

int sendCommandCIP(const uint16_t *command)
{
    return command != 0;
}
