/*
 * Host stand-in for WeldaNix under Mono: the recorder's Tag32, Line32 and Data32 calls, and its
 * licence manager (LM), which always refuses. Not the recorder: the install named by win.ini
 * holds Startup.ini with the job's settings and a tag setup file whose INI sections are the
 * tags ([T1]) and lines ([P1L2] under V5, [R1P1L2] under V4); values live in memory until the
 * file changes or is read again.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "standin.h"

#define MAX_TAGS 5000
#define MAX_LINES 1000
#define TEXT 80

typedef struct { int bolActive; char strName[TEXT], strAddress[TEXT]; float sngValue; } tag_t;
typedef struct {
	int bolActive;
	char strLabel[TEXT], strType[TEXT], strAddress[TEXT], strTag[TEXT], strInput[4][TEXT];
	float sngValue;
} line_t;

static tag_t maryTags[MAX_TAGS + 1];		/* by tag number */
static float marySngOutputRead[MAX_TAGS + 1];	/* V4 output tags read by ReadTagOutputValue */
static line_t maryLines[MAX_LINES + 1];		/* by packed line number */
static char mstrLoaded[STANDIN_PATH];
static struct timespec mdatLoaded;
static int mbolReload = 0;
static int mintVersion = 0;
static char mstrClosed[STANDIN_PATH];

static int is_dir(const char *strPath)
{
	struct stat st;
	return stat(strPath, &st) == 0 && S_ISDIR(st.st_mode);
}

int standin_install(char *strDir)
{
	char strWinIni[STANDIN_PATH], strValue[STANDIN_PATH];
	standin_windir(strWinIni);
	strcat(strWinIni, "/win.ini");
	standin_ini_get(strWinIni, "mscanv5", "directory", "", strValue, sizeof strValue);
	standin_path(strValue, strDir);
	if (*strDir && is_dir(strDir)) return 5;
	standin_ini_get(strWinIni, "inscan", "directory", "", strValue, sizeof strValue);
	standin_path(strValue, strDir);
	if (*strDir && is_dir(strDir)) return 4;
	*strDir = 0;
	return 0;
}

int standin_running(void)
{
	char strDir[STANDIN_PATH];
	return standin_install(strDir) && strcmp(strDir, mstrClosed) != 0;
}

void standin_close(void)
{
	standin_install(mstrClosed);
}

static int version(void)
{
	char strDir[STANDIN_PATH];
	int intVersion = standin_install(strDir);
	return mintVersion ? mintVersion : intVersion;
}

/* A setting of Startup.ini; folders are relative to the install folder. */
static int setting(const char *strKey, char *strOut, int intSize, int bolFolder)
{
	char strDir[STANDIN_PATH], strIni[STANDIN_PATH], strValue[STANDIN_PATH];
	standin_install(strDir);
	snprintf(strIni, sizeof strIni, "%s/Startup.ini", strDir);
	standin_ini_get(strIni, "setup", strKey, "", strValue, sizeof strValue);
	if (bolFolder && *strValue)
	{
		char strRel[STANDIN_PATH];
		standin_path(strValue, strRel);
		if (strRel[0] == '/') strcpy(strValue, strRel);
		else snprintf(strValue, sizeof strValue, "%s/%s", strDir, strRel);
	}
	if (strOut && intSize > 0) snprintf(strOut, intSize, "%s", strValue);
	return (int)strlen(strOut ? strOut : strValue);
}

static int setting_int(const char *strKey)
{
	char strValue[32];
	setting(strKey, strValue, sizeof strValue, 0);
	return *strValue ? atoi(strValue) : -1;
}

/* V5 reads the .inx in the job's setup folder, V4 the .inp in the install folder. */
static void tag_file(char *strOut)
{
	char strName[STANDIN_PATH], strFolder[STANDIN_PATH];
	setting("tagfile", strName, sizeof strName, 0);
	if (version() == 5)
	{
		char *strExt = strstr(strName, ".inp");
		if (strExt) memcpy(strExt, ".inx", 4);
		setting("jobsetupdir", strFolder, sizeof strFolder, 1);
	}
	else
		standin_install(strFolder);
	snprintf(strOut, STANDIN_PATH, "%s/%s", strFolder, strName);
}

static void text(const char *strFile, const char *strSection, const char *strKey, char *strOut)
{
	standin_ini_get(strFile, strSection, strKey, "", strOut, TEXT);
}

/* Reads the tag setup file again when it is another file, it changed, or a reload was asked. */
static void load(void)
{
	char strFile[STANDIN_PATH], strSection[16], strValue[TEXT];
	struct stat st;
	tag_file(strFile);
	if (stat(strFile, &st) != 0) memset(&st, 0, sizeof st);
	if (!mbolReload && strcmp(strFile, mstrLoaded) == 0
	    && st.st_mtim.tv_sec == mdatLoaded.tv_sec && st.st_mtim.tv_nsec == mdatLoaded.tv_nsec)
		return;
	mbolReload = 0;
	strcpy(mstrLoaded, strFile);
	mdatLoaded = st.st_mtim;
	memset(maryTags, 0, sizeof maryTags);
	memset(maryLines, 0, sizeof maryLines);
	/* Section names are listed by reading the file's headers. */
	FILE *f = fopen(strFile, "r");
	char strLine[256];
	while (f && fgets(strLine, sizeof strLine, f))
	{
		int t, r = 1, p, l, n = 0;
		if (sscanf(strLine, " [%15[^]]]", strSection) != 1) continue;
		if (sscanf(strSection, "T%d%n", &t, &n) == 1 && !strSection[n] && t > 0 && t <= MAX_TAGS)
		{
			tag_t *tag = &maryTags[t];
			tag->bolActive = 1;
			text(strFile, strSection, "name", tag->strName);
			text(strFile, strSection, "address", tag->strAddress);
			text(strFile, strSection, "value", strValue);
			tag->sngValue = strtof(strValue, NULL);
		}
		else if ((sscanf(strSection, "R%dP%dL%d%n", &r, &p, &l, &n) == 3
			  || sscanf(strSection, "P%dL%d%n", &p, &l, &n) == 2) && !strSection[n])
		{
			int intPacked = (r - 1) * 100 + (p - 1) * 10 + l;
			if (intPacked < 1 || intPacked > MAX_LINES) continue;
			line_t *line = &maryLines[intPacked];
			line->bolActive = 1;
			text(strFile, strSection, "label", line->strLabel);
			text(strFile, strSection, "type", line->strType);
			text(strFile, strSection, "address", line->strAddress);
			text(strFile, strSection, "tag", line->strTag);
			text(strFile, strSection, "a", line->strInput[0]);
			text(strFile, strSection, "b", line->strInput[1]);
			text(strFile, strSection, "c", line->strInput[2]);
			text(strFile, strSection, "d", line->strInput[3]);
			text(strFile, strSection, "value", strValue);
			line->sngValue = strtof(strValue, NULL);
		}
	}
	if (f) fclose(f);
}

static tag_t *tag(int t)
{
	static tag_t tagNone;
	load();
	if (t < 1 || t > MAX_TAGS) { memset(&tagNone, 0, sizeof tagNone); return &tagNone; }
	return &maryTags[t];
}

/* Lines come by flat index (packed number - 1) or by 1-based recorder, page and line. */
static line_t *line(int intPacked)
{
	static line_t lineNone;
	load();
	if (intPacked < 1 || intPacked > MAX_LINES) { memset(&lineNone, 0, sizeof lineNone); return &lineNone; }
	return &maryLines[intPacked];
}

static line_t *line_at(int r, int p, int l)
{
	return line((r - 1) * 100 + (p - 1) * 10 + l);
}

static int copy(char *strOut, int intSize, const char *strText)
{
	if (strOut && intSize > 0) snprintf(strOut, intSize, "%s", strText);
	return (int)strlen(strText) < intSize ? (int)strlen(strText) : intSize - 1;
}

/* V4 tag types: 0 = input tags T1..., 1 = output tags T2001... */
static int v4_tag(int intType, int intIndex)
{
	return intType == 0 ? intIndex + 1 : intIndex + 2001;
}

/* Line32 and Data32 */

int SetRecorderVersion(int intVersion) { mintVersion = intVersion; mbolReload = 1; return 1; }
int ReloadRecorderSetup(void) { mbolReload = 1; load(); return 1; }
int IsLineActive(int intIndex) { return line(intIndex + 1)->bolActive; }
int GetLineLabel(int intIndex, char *strOut) { return copy(strOut, 40, line(intIndex + 1)->strLabel); }
int GetLineAddressSZ(int intIndex, char *strOut) { return copy(strOut, 40, line(intIndex + 1)->strAddress); }

int GetLineText(int intIndex, int intParam, char *strOut)
{
	line_t *l = line(intIndex + 1);
	const char *strText = "";
	if (intParam == 3) strText = l->strType;
	else if (intParam == 8) strText = l->strTag;
	else if (intParam >= 91 && intParam <= 94) strText = l->strInput[intParam - 91];
	return copy(strOut, TEXT, strText);
}

int SetLineParamData(int intIndex, int intParam, float sngValue)
{
	line_t *l = line(intIndex + 1);
	if (intParam != 101 || !l->bolActive) return 0;
	l->sngValue = sngValue;
	return 1;
}

/* Tag32 */

void ReadInputModule(void) { mbolReload = 1; load(); }
void GetTagFileName(char *strOut) { setting("tagfile", strOut, 128, 0); }
int GetJobName(char *strOut, int intLen) { return setting("jobname", strOut, intLen, 0); }
int GetJobPath(char *strOut, int intLen) { return setting("jobpath", strOut, intLen, 1); }
int GetJobDir(char *strOut, int intLen) { return setting("jobdir", strOut, intLen, 1); }
int GetJobDataDir(char *strOut, int intLen) { return setting("jobdatadir", strOut, intLen, 1); }
int GetJobSetupDir(char *strOut, int intLen) { return setting("jobsetupdir", strOut, intLen, 1); }
int GetJobTempDir(char *strOut, int intLen) { return setting("jobtempdir", strOut, intLen, 1); }
int GetJobINIFile(char *strOut, int intLen) { return setting("jobinifile", strOut, intLen, 1); }
int GetMasterINIFile(char *strOut, int intLen) { return setting("masterinifile", strOut, intLen, 1); }
int GetJobType(void) { return setting_int("jobtype"); }
int GetOperatingMode(void) { return setting_int("operatingmode"); }
int GetUserMode(void) { return setting_int("usermode"); }

void DisplayAboutDlg(int hwnd)
{
	char strName[TEXT];
	setting("installname", strName, sizeof strName, 0);
	fprintf(stderr, "DisplayAboutDlg %s, version %d\n", strName, version());
}

int IsTagActive(int intType, int intIndex) { return tag(v4_tag(intType, intIndex))->bolActive; }
int IsTagActiveEx(int intIndex) { return tag(intIndex + 1)->bolActive; }
void GetTagName(int intType, int intIndex, char *strOut) { copy(strOut, TEXT, tag(v4_tag(intType, intIndex))->strName); }
void GetTagNameEx(int intIndex, char *strOut) { copy(strOut, TEXT, tag(intIndex + 1)->strName); }

/* Only SetupRealAddress (11) is asked for. */
int GetTagText(int intIndex, int intParam, char *strOut)
{
	return copy(strOut, TEXT, intParam == 11 ? tag(intIndex + 1)->strAddress : "");
}
int GetTagTextEx(int intIndex, int intParam, char *strOut) { return GetTagText(intIndex, intParam, strOut); }

float GetTagReading(int intIndex) { return tag(intIndex + 1)->sngValue; }
float GetLineReading(int r, int p, int l) { return line_at(r, p, l)->sngValue; }
float GetLineReadingEx(int p, int l) { return line_at(1, p, l)->sngValue; }

static int set_tag(int t, float sngValue)
{
	tag_t *tg = tag(t);
	if (!tg->bolActive) return 0;
	tg->sngValue = sngValue;
	return 1;
}

int SetTagReading(int intIndex, float sngValue) { return set_tag(intIndex + 1, sngValue); }
int SetTagOutputValue(int intIndex, float sngValue, int intFlags, int hwnd) { return set_tag(intIndex + 2001, sngValue); }
int SetTagOutputValueEx(int intIndex, float sngValue, int intFlags, int hwnd) { return set_tag(intIndex + 1, sngValue); }

int ReadTagOutputValue(int intIndex, int intFlags, int hwnd)
{
	tag_t *tg = tag(intIndex + 2001);
	if (!tg->bolActive) return 0;
	marySngOutputRead[intIndex + 2001] = tg->sngValue;
	return 1;
}

float GetTagOutputReadValue(int intIndex)
{
	return intIndex >= 0 && intIndex + 2001 <= MAX_TAGS ? marySngOutputRead[intIndex + 2001] : 0;
}

/* LM: a licence server stand-in that always refuses. */

int LM_IsFeatureInstalled(const char *strFeature, const char *strVersion) { return 0; }

int LM_GetFeatureModuleString(const char *strFeature, const char *strVersion, char *strModule)
{
	if (strModule) *strModule = 0;
	return 0;
}
