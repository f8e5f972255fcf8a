/*
 * Host stand-in for WeldaNix under Mono: what windows.c (kernel32, user32, shell32) and
 * recorder.c (the recorder's Tag32, Line32, Data32 and LM libraries) share. Not the real
 * Windows or recorder: a small replacement built into one shared library, see README.md.
 */
#ifndef STANDIN_H
#define STANDIN_H

#include <stddef.h>

#define STANDIN_PATH 1024

/* Copies a Windows path, turning '\' into '/'. */
void standin_path(const char *strIn, char *strOut);
/* The stand-in's Windows folder: $WINDIR, else the folder "Windows" beside this library. */
void standin_windir(char *strOut);
/* An INI value (section and key in any case); a bare file name lives in the Windows folder.
   Copies at most intSize - 1 characters and returns how many; strDefault when missing. */
int standin_ini_get(const char *strFile, const char *strSection, const char *strKey,
		    const char *strDefault, char *strOut, int intSize);
/* Writes, or with a null value removes, one key; creates file and section. 1 on success. */
int standin_ini_set(const char *strFile, const char *strSection, const char *strKey,
		    const char *strValue);
/* The recorder's install folder from win.ini and its version (5, 4, or 0 for none). */
int standin_install(char *strDir);
/* 1 while the recorder runs: its install folder exists and it was not asked to close. */
int standin_running(void);
/* Asks the running recorder to close. */
void standin_close(void);

#endif
