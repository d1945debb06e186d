/* Stand-in for TAPI32.DLL's tapiRequestMakeCall, imported by de.ixvivia.Charis (PhoneNumberWidget)
 * through <dllmap>. There is no telephony device here: each call request is recorded as a line
 * "<number>\t<application>" appended to the file named by CHARIS_TAPI_CALLS (default /tmp/charis_tapi32.calls). */
#include <stdio.h>
#include <stdlib.h>

#define TAPIERR_NOREQUESTRECIPIENT (-2L)
#define TAPIERR_INVALDESTADDRESS (-4L)

long tapiRequestMakeCall(const char *destAddress, const char *appName, const char *calledParty, const char *comment) {
  (void)calledParty; (void)comment;
  if (!destAddress || !*destAddress)
    return TAPIERR_INVALDESTADDRESS;
  const char *path = getenv("CHARIS_TAPI_CALLS");
  FILE *calls = fopen(path && *path ? path : "/tmp/charis_tapi32.calls", "a");
  if (!calls)
    return TAPIERR_NOREQUESTRECIPIENT;
  fprintf(calls, "%s\t%s\n", destAddress, appName ? appName : "");
  fclose(calls);
  return 0;
}
