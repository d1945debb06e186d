/* Stand-in for TAPI32.DLL's tapiRequestMakeCall, imported by de.ixvivia.Charis (PhoneNumberWidget)
 * through <dllmap>. There is no telephony device here: the request is kept, and the answer is that
 * no application takes call requests. */
#include <string.h>

#define TAPIERR_NOREQUESTRECIPIENT (-2L)
#define TAPIERR_INVALDESTADDRESS (-4L)

static char last_destination[128];

long tapiRequestMakeCall(const char *destAddress, const char *appName, const char *calledParty, const char *comment) {
  (void)appName; (void)calledParty; (void)comment;
  if (!destAddress || !*destAddress)
    return TAPIERR_INVALDESTADDRESS;
  strncpy(last_destination, destAddress, sizeof last_destination - 1);
  return TAPIERR_NOREQUESTRECIPIENT;
}
