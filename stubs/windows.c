/*
 * Host stand-in for WeldaNix under Mono: the Windows calls (kernel32, user32, shell32) that
 * WeldaNix makes through DllImport. Not Windows: INI files, the Windows folder, LoadLibrary,
 * ShellExecute, and the recorder's own windows only, which exist while recorder.c says it runs.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <unistd.h>
#include <libgen.h>
#include "standin.h"

void standin_path(const char *strIn, char *strOut)
{
	snprintf(strOut, STANDIN_PATH, "%s", strIn ? strIn : "");
	for (char *p = strOut; *p; p++)
		if (*p == '\\') *p = '/';
}

void standin_windir(char *strOut)
{
	const char *strEnv = getenv("WINDIR");
	Dl_info info;
	if (strEnv && *strEnv)
		standin_path(strEnv, strOut);
	else if (dladdr((void *)standin_windir, &info) && info.dli_fname)
	{
		char strLib[STANDIN_PATH];
		snprintf(strLib, sizeof strLib, "%s", info.dli_fname);
		snprintf(strOut, STANDIN_PATH, "%s/Windows", dirname(strLib));
	}
	else
		strcpy(strOut, "Windows");
}

/* A bare file name lives in the Windows folder, as on Windows. */
static void ini_path(const char *strFile, char *strOut)
{
	char strPath[STANDIN_PATH];
	standin_path(strFile, strPath);
	if (strchr(strPath, '/'))
		strcpy(strOut, strPath);
	else
	{
		char strWin[STANDIN_PATH];
		standin_windir(strWin);
		snprintf(strOut, STANDIN_PATH, "%s/%s", strWin, strPath);
	}
}

static char *read_text(const char *strPath)
{
	FILE *f = fopen(strPath, "rb");
	if (!f) return NULL;
	size_t intLen = 0, intCap = 4096;
	char *strText = malloc(intCap + 1);
	size_t n;
	while ((n = fread(strText + intLen, 1, intCap - intLen, f)) > 0)
	{
		intLen += n;
		if (intLen == intCap) strText = realloc(strText, (intCap *= 2) + 1);
	}
	fclose(f);
	strText[intLen] = 0;
	return strText;
}

/* Trims the text [a, b). */
static void trim(const char **a, const char **b)
{
	while (*a < *b && isspace((unsigned char)**a)) (*a)++;
	while (*b > *a && isspace((unsigned char)(*b)[-1])) (*b)--;
}

static int same(const char *a, const char *b, const char *strName)
{
	return (size_t)(b - a) == strlen(strName) && strncasecmp(a, strName, b - a) == 0;
}

/* Calls fn for every line with its section and, for key lines, key and value bounds. */
typedef int (*line_fn)(void *ctx, const char *strLine, const char *strEnd, const char *strSec,
		       const char *strSecEnd, const char *strKey, const char *strKeyEnd,
		       const char *strVal, const char *strValEnd);

static void each_line(const char *strText, line_fn fn, void *ctx)
{
	const char *strSec = NULL, *strSecEnd = NULL;
	const char *p = strText;
	while (*p)
	{
		const char *strEnd = strchr(p, '\n');
		if (!strEnd) strEnd = p + strlen(p);
		const char *a = p, *b = strEnd;
		const char *strKey = NULL, *strKeyEnd = NULL, *strVal = NULL, *strValEnd = NULL;
		trim(&a, &b);
		if (a < b && *a == '[' && b[-1] == ']')
		{
			strSec = a + 1; strSecEnd = b - 1;
			trim(&strSec, &strSecEnd);
		}
		else if (a < b && *a != ';')
		{
			const char *strEq = memchr(a, '=', b - a);
			if (strEq)
			{
				strKey = a; strKeyEnd = strEq;
				strVal = strEq + 1; strValEnd = b;
				trim(&strKey, &strKeyEnd);
				trim(&strVal, &strValEnd);
			}
		}
		if (fn(ctx, p, *strEnd ? strEnd + 1 : strEnd, strSec, strSecEnd, strKey, strKeyEnd,
		       strVal, strValEnd))
			return;
		p = *strEnd ? strEnd + 1 : strEnd;
	}
}

struct find_ctx { const char *strSection, *strKey, *strVal, *strValEnd; };

static int find_key(void *v, const char *l, const char *le, const char *s, const char *se,
		    const char *k, const char *ke, const char *val, const char *vale)
{
	struct find_ctx *c = v;
	if (k && s && same(s, se, c->strSection) && same(k, ke, c->strKey))
	{
		c->strVal = val; c->strValEnd = vale;
		return 1;
	}
	return 0;
}

int standin_ini_get(const char *strFile, const char *strSection, const char *strKey,
		    const char *strDefault, char *strOut, int intSize)
{
	char strPath[STANDIN_PATH];
	struct find_ctx c = { strSection, strKey, NULL, NULL };
	const char *a = strDefault ? strDefault : "", *b;
	char *strText;
	ini_path(strFile, strPath);
	strText = read_text(strPath);
	if (strText && strSection && strKey) each_line(strText, find_key, &c);
	if (c.strVal) { a = c.strVal; b = c.strValEnd; }
	else b = a + strlen(a);
	int intLen = 0;
	if (strOut && intSize > 0)
	{
		intLen = (int)(b - a) < intSize - 1 ? (int)(b - a) : intSize - 1;
		memcpy(strOut, a, intLen);
		strOut[intLen] = 0;
	}
	free(strText);
	return intLen;
}

struct set_ctx {
	const char *strSection, *strKey, *strValue;
	char *strOut; size_t intLen, intCap;
	size_t intInsert; int bolSection, bolDone;
};

static void put(struct set_ctx *c, const char *a, size_t n)
{
	if (c->intLen + n + 1 > c->intCap)
		c->strOut = realloc(c->strOut, c->intCap = (c->intLen + n + 1) * 2);
	memcpy(c->strOut + c->intLen, a, n);
	c->intLen += n;
}

static int set_key(void *v, const char *l, const char *le, const char *s, const char *se,
		   const char *k, const char *ke, const char *val, const char *vale)
{
	struct set_ctx *c = v;
	int bolIn = s && same(s, se, c->strSection);
	const char *a = l, *b = le;
	trim(&a, &b);
	if (bolIn) c->bolSection = 1;
	if (bolIn && k && !c->bolDone && same(k, ke, c->strKey))
	{
		c->bolDone = 1;
		if (c->strValue)
		{
			put(c, c->strKey, strlen(c->strKey));
			put(c, "=", 1);
			put(c, c->strValue, strlen(c->strValue));
			put(c, "\n", 1);
		}
		return 0;
	}
	if (le > l && le[-1] != '\n') { put(c, l, le - l); put(c, "\n", 1); }
	else put(c, l, le - l);
	if (bolIn && a < b) c->intInsert = c->intLen;
	return 0;
}

int standin_ini_set(const char *strFile, const char *strSection, const char *strKey,
		    const char *strValue)
{
	char strPath[STANDIN_PATH];
	struct set_ctx c = { strSection, strKey, strValue, NULL, 0, 0, 0, 0, 0 };
	char *strText;
	FILE *f;
	if (!strSection || !strKey) return 0;
	ini_path(strFile, strPath);
	strText = read_text(strPath);
	put(&c, "", 0);
	if (strText) each_line(strText, set_key, &c);
	free(strText);
	if (!c.bolDone && strValue)
	{
		size_t intAt = c.intLen;
		if (!c.bolSection)
		{
			put(&c, "[", 1);
			put(&c, strSection, strlen(strSection));
			put(&c, "]\n", 2);
			intAt = c.intLen;
		}
		else
			intAt = c.intInsert;
		size_t intTail = c.intLen - intAt;
		size_t intNew = strlen(strKey) + strlen(strValue) + 2;
		put(&c, "", intNew);
		memmove(c.strOut + intAt + intNew, c.strOut + intAt, intTail);
		sprintf(c.strOut + intAt, "%s=%s", strKey, strValue);
		c.strOut[intAt + intNew - 1] = '\n';
	}
	f = fopen(strPath, "wb");
	if (f)
	{
		fwrite(c.strOut, 1, c.intLen, f);
		fclose(f);
	}
	free(c.strOut);
	return f != NULL;
}

/* kernel32 */

int GetWindowsDirectoryA(char *strBuffer, unsigned int intSize)
{
	char strWin[STANDIN_PATH];
	standin_windir(strWin);
	if (strBuffer && intSize > 0) snprintf(strBuffer, intSize, "%s", strWin);
	return (int)strlen(strWin);
}

int GetPrivateProfileStringA(const char *strApp, const char *strKey, const char *strDefault,
			     char *strReturned, int intSize, const char *strFile)
{
	return standin_ini_get(strFile, strApp, strKey, strDefault, strReturned, intSize);
}

int WritePrivateProfileStringA(const char *strApp, const char *strKey, const char *strValue,
			       const char *strFile)
{
	return standin_ini_set(strFile, strApp, strKey, strValue);
}

void *LoadLibraryA(const char *strFile)
{
	char strPath[STANDIN_PATH];
	standin_path(strFile, strPath);
	return dlopen(strPath, RTLD_NOW | RTLD_LOCAL);
}

int FreeLibrary(void *hLib)
{
	return hLib && dlclose(hLib) == 0;
}

/* shell32 */

int ShellExecuteA(int hwnd, const char *strOperation, const char *strFile,
		  const char *strParameters, const char *strDirectory, int nShowCmd)
{
	char strPath[STANDIN_PATH];
	standin_path(strFile, strPath);
	fprintf(stderr, "ShellExecute %s %s\n", strOperation ? strOperation : "open",
		strFile ? strFile : "");
	return access(strPath, F_OK) == 0 ? 42 : 2;
}

/* user32: the recorder's windows */

enum { W_LOADER, W_V5, W_TRAY, W_PRINT, W_COUNT };
static const char *maryClass[W_COUNT] = { "LoaderWClass", "EvsaLixV5", "Tray32WndClass",
					  "Intech32printserver" };
static const char *maryTitle[W_COUNT] = { "Evsalix Loader", "Evsalix V5", "Evsalix Tray",
					  "Evsalix Print Server" };
#define HWND_BASE 0x1000
static int mintForeground = 0;

static int window_of(int hwnd)
{
	char strDir[STANDIN_PATH];
	int w = hwnd - HWND_BASE;
	if (w < 0 || w >= W_COUNT || !standin_running()) return -1;
	int intVersion = standin_install(strDir);
	if ((w == W_LOADER && intVersion != 4) || (w == W_V5 && intVersion != 5)) return -1;
	return w;
}

/* The loader and the print server follow Startup.ini's appsvisible, which ShowWindow sets. */
static int shows_apps(int w)
{
	return w == W_LOADER || w == W_PRINT;
}

static void startup_ini(char *strOut)
{
	char strDir[STANDIN_PATH];
	standin_install(strDir);
	snprintf(strOut, STANDIN_PATH, "%s/Startup.ini", strDir);
}

int FindWindowA(const char *strClassName, const char *strWindowName)
{
	for (int w = 0; w < W_COUNT; w++)
		if (window_of(HWND_BASE + w) >= 0
		    && (!strClassName || strcasecmp(strClassName, maryClass[w]) == 0)
		    && (!strWindowName || strcmp(strWindowName, maryTitle[w]) == 0))
			return HWND_BASE + w;
	return 0;
}

int IsWindowVisible(int hwnd)
{
	char strIni[STANDIN_PATH], strValue[8];
	int w = window_of(hwnd);
	if (w < 0) return 0;
	if (!shows_apps(w)) return 1;
	startup_ini(strIni);
	standin_ini_get(strIni, "setup", "appsvisible", "1", strValue, sizeof strValue);
	return strcmp(strValue, "0") != 0;
}

int ShowWindow(int hwnd, int nCmdShow)
{
	char strIni[STANDIN_PATH];
	int bolWasVisible = IsWindowVisible(hwnd);
	int w = window_of(hwnd);
	if (w >= 0 && shows_apps(w))
	{
		startup_ini(strIni);
		standin_ini_set(strIni, "setup", "appsvisible", nCmdShow == 0 ? "0" : "1");
	}
	return bolWasVisible;
}

int SetForegroundWindow(int hwnd)
{
	if (window_of(hwnd) < 0) return 0;
	mintForeground = hwnd;
	return 1;
}

int GetForegroundWindow(void)
{
	return window_of(mintForeground) >= 0 ? mintForeground : 0;
}

#define MESSAGES 64
static char maryMessage[MESSAGES][64];

int RegisterWindowMessageA(const char *strString)
{
	int i;
	if (!strString || !*strString) return 0;
	for (i = 0; i < MESSAGES && maryMessage[i][0]; i++)
		if (strcasecmp(maryMessage[i], strString) == 0) return 0xC000 + i;
	if (i == MESSAGES) return 0;
	snprintf(maryMessage[i], sizeof maryMessage[i], "%s", strString);
	return 0xC000 + i;
}

int PostMessageA(int hwnd, int wMsg, int wParam, int lParam)
{
	int w = window_of(hwnd);
	if (w < 0) return 0;
	if (w == W_TRAY && wMsg == RegisterWindowMessageA("APPCLOSE")) standin_close();
	return 1;
}
