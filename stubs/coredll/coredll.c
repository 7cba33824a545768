/* Stand-in for the device's CoreDLL registry API (Windows CE), built into libcoredll.so: only the
   six calls that CReg.UtilRegistry makes, answering with the Win32 codes. The registry is kept in
   a plain text file named by COREDLL_REGISTRY (registry.txt in the working directory when unset),
   read when a key is opened or deleted and written after each change. One line a value,
   key<TAB>name<TAB>type<TAB>data, or the key alone for a key made without values. Under Mono the
   strings come as UTF-8 and the hive as HKEY_LOCAL_MACHINE sign-extended to 64 bits. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define HKEY_LOCAL_MACHINE 0x80000002u
enum { ERROR_SUCCESS = 0, ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_HANDLE = 6, ERROR_MORE_DATA = 234 };
enum { REG_SZ = 1, REG_DWORD = 4 };

typedef struct { char *key, *name, *data; int type; } Entry; /* name NULL: the key alone */
static Entry *entries;
static int count;
static char **handles; /* the key path of each open handle; handle n is handles[n - 1] */
static int nhandles;

static const char *file(void)
{
	const char *name = getenv("COREDLL_REGISTRY");
	return name && *name ? name : "registry.txt";
}

static void add(const char *key, const char *name, int type, const char *data)
{
	entries = realloc(entries, (count + 1) * sizeof *entries);
	entries[count++] = (Entry){ strdup(key), name ? strdup(name) : NULL, data ? strdup(data) : NULL, type };
}

static void drop(Entry *e)
{
	free(e->key);
	free(e->name);
	free(e->data);
}

static void load(void)
{
	char line[4096];
	FILE *f;
	while (count)
		drop(&entries[--count]);
	if (!(f = fopen(file(), "r")))
		return;
	while (fgets(line, sizeof line, f)) {
		char *field[4] = { line };
		line[strcspn(line, "\r\n")] = 0;
		for (int i = 1; i < 4 && field[i - 1] && (field[i] = strchr(field[i - 1], '\t')); i++)
			*field[i]++ = 0;
		add(line, field[1], field[2] ? atoi(field[2]) : 0, field[3] ? field[3] : "");
	}
	fclose(f);
}

static void save(void)
{
	FILE *f = fopen(file(), "w");
	if (!f)
		return;
	for (int i = 0; i < count; i++)
		if (entries[i].name)
			fprintf(f, "%s\t%s\t%d\t%s\n", entries[i].key, entries[i].name, entries[i].type, entries[i].data);
		else
			fprintf(f, "%s\n", entries[i].key);
	fclose(f);
}

/* The key path behind a handle: "" for the hive, NULL for a handle not known. */
static const char *path_of(intptr_t hKey)
{
	if ((uint32_t)hKey == HKEY_LOCAL_MACHINE)
		return "";
	return hKey > 0 && hKey <= nhandles ? handles[hKey - 1] : NULL;
}

static char *join(const char *path, const char *subKey)
{
	char *full = malloc(strlen(path) + strlen(subKey) + 2);
	sprintf(full, *path ? "%s\\%s" : "%s%s", path, subKey);
	return full;
}

/* Whether key is path itself or lies below it; names compare without regard to case. */
static int under(const char *key, const char *path)
{
	size_t n = strlen(path);
	return strncasecmp(key, path, n) == 0 && (n == 0 || key[n] == 0 || key[n] == '\\');
}

static Entry *value(const char *path, const char *name)
{
	for (int i = 0; i < count; i++)
		if (entries[i].name && strcasecmp(entries[i].key, path) == 0 && strcasecmp(entries[i].name, name) == 0)
			return &entries[i];
	return NULL;
}

/* UTF-16 units in UTF-8 text: one per lead byte, two for a four-byte sequence. */
static int utf16_length(const char *s)
{
	int n = 0;
	for (; *s; s++)
		n += ((*s & 0xC0) != 0x80) + ((unsigned char)*s >= 0xF0);
	return n;
}

int RegCreateKeyEx(intptr_t hKey, const char *lpSubKey, int Reserved, const char *lpClass, int dwOptions,
	int samDesired, void *lpSecurityAttributes, intptr_t *phkResult, int *lpdwDisposition)
{
	const char *parent = path_of(hKey);
	char *path;
	int found = 0;
	if (!parent)
		return ERROR_INVALID_HANDLE;
	load();
	path = join(parent, lpSubKey);
	for (int i = 0; i < count && !found; i++)
		found = under(entries[i].key, path);
	if (!found) {
		add(path, NULL, 0, NULL);
		save();
	}
	*lpdwDisposition = found ? 2 : 1;
	handles = realloc(handles, (nhandles + 1) * sizeof *handles);
	handles[nhandles++] = path;
	*phkResult = nhandles;
	return ERROR_SUCCESS;
}

int RegQueryValueEx(intptr_t hKey, const char *lpValueName, int Res1, int *lpType, void *lpData, int *lpcbData)
{
	const char *path = path_of(hKey);
	Entry *e;
	int size;
	if (!path)
		return ERROR_INVALID_HANDLE;
	if (!(e = value(path, lpValueName)))
		return ERROR_FILE_NOT_FOUND;
	size = e->type == REG_SZ ? (utf16_length(e->data) + 1) * 2 : 4;
	*lpType = e->type;
	/* The second test keeps UTF-8 text inside the caller's buffer of *lpcbData bytes. */
	if (size > *lpcbData || (e->type == REG_SZ && (int)strlen(e->data) >= *lpcbData)) {
		*lpcbData = size;
		return ERROR_MORE_DATA;
	}
	if (e->type == REG_SZ)
		strcpy(lpData, e->data);
	else
		*(int *)lpData = atoi(e->data);
	*lpcbData = size;
	return ERROR_SUCCESS;
}

int RegSetValueEx(intptr_t hKey, const char *lpValueName, int Res1, int dwType, const void *lpData, int cbData)
{
	const char *path = path_of(hKey);
	char number[16];
	const char *data = lpData;
	Entry *e;
	if (!path)
		return ERROR_INVALID_HANDLE;
	if (dwType != REG_SZ) {
		snprintf(number, sizeof number, "%d", *(const int *)lpData);
		data = number;
	}
	if ((e = value(path, lpValueName))) {
		free(e->data);
		e->data = strdup(data);
		e->type = dwType;
	} else
		add(path, lpValueName, dwType, data);
	save();
	return ERROR_SUCCESS;
}

int RegCloseKey(intptr_t hKey)
{
	if (hKey <= 0 || hKey > nhandles || !handles[hKey - 1])
		return ERROR_INVALID_HANDLE;
	free(handles[hKey - 1]);
	handles[hKey - 1] = NULL;
	return ERROR_SUCCESS;
}

int RegDeleteKey(intptr_t hKey, const char *lpSubKey)
{
	const char *parent = path_of(hKey);
	char *path;
	int kept = 0, before;
	if (!parent)
		return ERROR_INVALID_HANDLE;
	load();
	before = count;
	path = join(parent, lpSubKey);
	for (int i = 0; i < count; i++)
		if (under(entries[i].key, path))
			drop(&entries[i]);
		else
			entries[kept++] = entries[i];
	count = kept;
	free(path);
	if (count == before)
		return ERROR_FILE_NOT_FOUND;
	save();
	return ERROR_SUCCESS;
}

/* Every change is already on file. */
int RegFlushKey(intptr_t hKey)
{
	return ERROR_SUCCESS;
}
