// Stand-in for <windows.h>, for building the native helper where Windows is not: only the types
// and the calling convention that the helper and the stand-in <mmsystem.h> use.
#pragma once
#include <cstdint>

typedef unsigned int UINT;
typedef unsigned int DWORD;
typedef unsigned short WORD;
typedef uintptr_t UINT_PTR;
typedef uintptr_t DWORD_PTR;

#define WINAPI
