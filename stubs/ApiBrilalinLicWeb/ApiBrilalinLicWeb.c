/* Stand-in for the licence server's web API (ApiBrilalinLicWeb.dll), which can't be had here.
   Only the entry point the application calls: Logout. It always refuses: it returns an error
   code and writes the reason into AError (the caller passes a 250-character buffer). */
#include <string.h>

int Logout(const char *AUsuario, char *AError)
{
    (void)AUsuario;
    if (AError != 0)
        strcpy(AError, "Servidor de licencias no disponible");
    return 1;
}
