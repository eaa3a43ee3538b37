// Native helper that Proxy32 and Proxy64 import: the five calls of the Windows multimedia API's
// MIDI output, with their results as zero-ended text. Each proxy slot (port, 0 to 63) has its own
// output handle and its own buffer for the capabilities reply.
#include <cstdio>
#include <string>
#include <windows.h>
#include <mmsystem.h>

#ifdef _WIN32
#define SHARPMIDI_API extern "C" __declspec(dllexport)
#else
#define SHARPMIDI_API extern "C"
#endif

// A case that returns the code's own name; only the names that Proxy tells apart for a call are
// listed under it, since Proxy counts any other text as success.
#define CASE_NAME(code) case code: return #code;
#define CASE_MOD(name) case MOD_##name: return #name;

static HMIDIOUT handles[64];
static char capsReplies[64][1024];

static const char* TechnologyName(WORD technology)
{
    switch (technology)
    {
        CASE_MOD(MIDIPORT)
        CASE_MOD(SYNTH)
        CASE_MOD(SQSYNTH)
        CASE_MOD(FMSYNTH)
        CASE_MOD(MAPPER)
        CASE_MOD(WAVETABLE)
        CASE_MOD(SWSYNTH)
        default:
            return "";
    }
}

static const char* CapsStatus(MMRESULT result)
{
    switch (result)
    {
        CASE_NAME(MMSYSERR_BADDEVICEID)
        CASE_NAME(MMSYSERR_INVALPARAM)
        CASE_NAME(MMSYSERR_NODRIVER)
        CASE_NAME(MMSYSERR_NOMEM)
        default:
            return "ERROR";
    }
}

SHARPMIDI_API UINT WINAPI midiOutGetNumDevsCPP()
{
    return midiOutGetNumDevs();
}

/// <summary>
/// "key=:=value" pairs joined by "|:|", as MidiOutCaps reads them; on failure the status alone.
/// </summary>
SHARPMIDI_API const char* WINAPI midiOutGetDevCapsCPP(int device_id, UINT port)
{
    char* reply = capsReplies[port];
    MIDIOUTCAPS caps;
    MMRESULT result = midiOutGetDevCaps(device_id, &caps, sizeof(caps));
    if (result != MMSYSERR_NOERROR)
    {
        snprintf(reply, sizeof(capsReplies[port]), "status=:=%s", CapsStatus(result));
        return reply;
    }

    const struct { DWORD flag; const char* name; } supportNames[] =
    {
        { MIDICAPS_CACHE, "CACHE" },
        { MIDICAPS_LRVOLUME, "LRVOLUME" },
        { MIDICAPS_STREAM, "STREAM" },
        { MIDICAPS_VOLUME, "VOLUME" }
    };
    std::string support;
    for (const auto& s : supportNames)
    {
        if (caps.dwSupport & s.flag)
            support += (support.empty() ? "" : ",") + std::string(s.name);
    }

    snprintf(reply, sizeof(capsReplies[port]),
        "status=:=MMSYSERR_NOERROR|:|productname=:=%s|:|manufacturer_code=:=%X|:|"
        "product_code=:=%X|:|driverversion=:=%u.%u|:|technology=:=%s|:|voices=:=%u|:|"
        "maxnotes=:=%u|:|channelmask=:=%X|:|support=:=%s",
        caps.szPname, (unsigned)caps.wMid, (unsigned)caps.wPid,
        (unsigned)(caps.vDriverVersion >> 8) & 0xFF, (unsigned)caps.vDriverVersion & 0xFF,
        TechnologyName(caps.wTechnology), (unsigned)caps.wVoices, (unsigned)caps.wNotes,
        (unsigned)caps.wChannelMask, support.c_str());
    return reply;
}

SHARPMIDI_API const char* WINAPI midiOutOpenCPP(int device_id, UINT port)
{
    switch (midiOutOpen(&handles[port], device_id, 0, 0, CALLBACK_NULL))
    {
        CASE_NAME(MMSYSERR_NOERROR)
        CASE_NAME(MMSYSERR_BADDEVICEID)
        CASE_NAME(MMSYSERR_INVALPARAM)
        CASE_NAME(MMSYSERR_ALLOCATED)
        CASE_NAME(MMSYSERR_NOMEM)
        default:
            return "ERROR";
    }
}

SHARPMIDI_API const char* WINAPI midiOutCloseCPP(UINT port)
{
    MMRESULT result = midiOutClose(handles[port]);
    if (result == MMSYSERR_NOERROR)
        handles[port] = NULL;
    switch (result)
    {
        CASE_NAME(MMSYSERR_NOERROR)
        CASE_NAME(MMSYSERR_INVALHANDLE)
        CASE_NAME(MIDIERR_STILLPLAYING)
        CASE_NAME(MMSYSERR_NOMEM)
        default:
            return "ERROR";
    }
}

SHARPMIDI_API const char* WINAPI midiOutShortMsgCPP(UINT port, DWORD msg)
{
    switch (midiOutShortMsg(handles[port], msg))
    {
        CASE_NAME(MMSYSERR_NOERROR)
        CASE_NAME(MIDIERR_BADOPENMODE)
        CASE_NAME(MIDIERR_NOTREADY)
        CASE_NAME(MMSYSERR_INVALHANDLE)
        default:
            return "ERROR";
    }
}
