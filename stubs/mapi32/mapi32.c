/* Stand-in for the desktop mail client's MAPI32.DLL, which this machine lacks. It exports
   MAPISendMail and does the client's part plainly: each mail it is handed becomes one new text
   file in the folder named by MAPI_OUTBOX (else the temp folder). It shows no window. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint32_t ULONG;

typedef struct
{
    ULONG ulReserved, ulRecipClass;
    char *lpszName, *lpszAddress;
    ULONG ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct
{
    ULONG ulReserved, flFlags, nPosition;
    char *lpszPathName, *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct
{
    ULONG ulReserved;
    char *lpszSubject, *lpszNoteText, *lpszMessageType, *lpszDateReceived, *lpszConversationID;
    ULONG flFlags;
    MapiRecipDesc *lpOriginator;
    ULONG nRecipCount;
    MapiRecipDesc *lpRecips;
    ULONG nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

#define MAPI_DIALOG 0x8
#define MAPI_E_FAILURE 2
#define MAPI_E_ATTACHMENT_NOT_FOUND 11
#define MAPI_E_INVALID_RECIPS 25

static const char *text(const char *s)
{
    return s ? s : "";
}

ULONG MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *msg, ULONG flags, ULONG reserved)
{
    static const char *classes[] = { "Orig", "To", "Cc", "Bcc" };
    for (ULONG i = 0; i < msg->nFileCount; i++)
    {
        FILE *f = fopen(text(msg->lpFiles[i].lpszPathName), "rb");
        if (!f)
            return MAPI_E_ATTACHMENT_NOT_FOUND;
        fclose(f);
    }
    if (msg->nRecipCount == 0 && !(flags & MAPI_DIALOG))
        return MAPI_E_INVALID_RECIPS;

    const char *dir = getenv("MAPI_OUTBOX");
    if (!dir || !*dir)
        dir = getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp";
    char path[4096];
    snprintf(path, sizeof path, "%s/mail-XXXXXX", dir);
    int fd = mkstemp(path);
    FILE *out = fd < 0 ? NULL : fdopen(fd, "w");
    if (!out)
        return MAPI_E_FAILURE;
    for (ULONG i = 0; i < msg->nRecipCount; i++)
    {
        const char *address = text(msg->lpRecips[i].lpszAddress);
        if (strncmp(address, "SMTP:", 5) == 0)
            address += 5;
        fprintf(out, "%s: %s\n", classes[msg->lpRecips[i].ulRecipClass & 3], address);
    }
    fprintf(out, "Subject: %s\n", text(msg->lpszSubject));
    for (ULONG i = 0; i < msg->nFileCount; i++)
        fprintf(out, "Attachment: %s\n", msg->lpFiles[i].lpszPathName);
    fprintf(out, "Dialog: %s\n\n%s\n", flags & MAPI_DIALOG ? "yes" : "no", text(msg->lpszNoteText));
    return fclose(out) == 0 ? 0 : MAPI_E_FAILURE;
}
