/* Stand-in for atpclient.dll, the Intel AT client that talks to the machine's firmware (a device, which
   can't be had here). It keeps the device's state in memory: SN and client id from the environment
   (ATPCLIENT_SN, ATPCLIENT_ID), enrolled or not, the expiry (Unix seconds) and the dTimer, which only the
   AT server stand-in's messages set. The messages are plain text, between the two stand-ins only. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ATHWStateEnum in TALTANOR.iAT.ToolsLib */
#define AT_ENROLL 0
#define AT_DEENROLL 1

static int m_enrolled = 0;
static int m_hasExp = 0;
static int m_expTime = 0;
static int m_dTimer = 0;

static void CopyEnv(const char *name, char *buf, int *len)
{
    const char *value = getenv(name);
    snprintf(buf, 60, "%s", value ? value : "");
    *len = (int)strlen(buf);
}

static int Request(const char *op, char *out_msg, int *out_len)
{
    char id[60];
    int idLen;

    CopyEnv("ATPCLIENT_ID", id, &idLen);
    *out_len = snprintf(out_msg, 4096, "%s %s", op, id);
    return 0;
}

int GetState(void)
{
    return m_enrolled ? AT_ENROLL : AT_DEENROLL;
}

int GetClientId(char *sn, int *snLen, char *clientId, int *idLen)
{
    CopyEnv("ATPCLIENT_SN", sn, snLen);
    CopyEnv("ATPCLIENT_ID", clientId, idLen);
    return 0;
}

int ClientEnroll(char *out_msg, int *out_len)
{
    return Request("ENROLL", out_msg, out_len);
}

int ClientDeEnroll(char *out_msg, int *out_len)
{
    return Request("DEENROLL", out_msg, out_len);
}

int ClientApplySettings(char *out_msg, int *out_len)
{
    return Request("SETTINGS", out_msg, out_len);
}

/* Applies the server's answer: "ENROLLED", "DEENROLLED" or "SET <expTime> <dTimer>"; writes nothing back. */
int ClientProcessMsg(const char *in_msg, int in_len, char *out_msg, int *out_len)
{
    char msg[4096];

    snprintf(msg, sizeof(msg), "%.*s", in_len, in_msg);
    *out_len = 0;
    if (0 == strcmp(msg, "ENROLLED"))
    {
        m_enrolled = 1;
    }
    else if (0 == strcmp(msg, "DEENROLLED"))
    {
        m_enrolled = 0;
    }
    else if (2 == sscanf(msg, "SET %d %d", &m_expTime, &m_dTimer))
    {
        m_hasExp = 1;
    }
    else
    {
        return 1;
    }
    return 0;
}

int GetExpTime(int *exp_time)
{
    if (!m_hasExp)
    {
        return 1;
    }
    *exp_time = m_expTime;
    return 0;
}

int GetDTimer(int *dTimer)
{
    *dTimer = m_dTimer;
    return 0;
}

int ClientVerifySerial(const char *serial, int serialLen)
{
    char sn[60];
    int snLen;

    if (serialLen <= 0)
    {
        return -1;
    }
    CopyEnv("ATPCLIENT_SN", sn, &snLen);
    return (serialLen == snLen && 0 == memcmp(serial, sn, snLen)) ? 0 : 1;
}
