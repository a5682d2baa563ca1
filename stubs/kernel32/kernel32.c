/* Stand-in for the Windows loader calls of kernel32.dll that RTPatchAPI imports, built into
 * libkernel32.so and mapped for kernel32.dll by a dllmap in the program's config.
 * LoadLibrary searches the folders of PATH as Windows does (';' or ':' separated, backslashes
 * read as '/'); GetProcAddress finds an stdcall-decorated name (Name@N) under its plain name. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_BAD_EXE_FORMAT 193

static int last_error;

static void to_slashes(char *s) {
	for (; *s; s++)
		if (*s == '\\')
			*s = '/';
}

/* The first folder holding the file is the one loaded from, as on Windows. */
void *LoadLibrary(const char *name) {
	const char *path = getenv("PATH");
	char *folders = strdup(path ? path : "");
	void *module = NULL;
	int found = 0;
	for (char *folder = strtok(folders, ";:"); folder && !found; folder = strtok(NULL, ";:")) {
		char *file = malloc(strlen(folder) + strlen(name) + 2);
		strcpy(file, folder);
		strcat(file, "/");
		strcat(file, name);
		to_slashes(file);
		if (access(file, F_OK) == 0) {
			found = 1;
			module = dlopen(file, RTLD_NOW | RTLD_LOCAL);
		}
		free(file);
	}
	free(folders);
	if (!module)
		last_error = found ? ERROR_BAD_EXE_FORMAT : ERROR_MOD_NOT_FOUND;
	return module;
}

void *GetProcAddress(void *module, const char *procname) {
	char *plain = strdup(procname);
	char *at = strchr(plain, '@');
	if (at)
		*at = '\0';
	void *proc = dlsym(module, plain);
	free(plain);
	if (!proc)
		last_error = ERROR_PROC_NOT_FOUND;
	return proc;
}

int FreeLibrary(void *module) {
	return dlclose(module) == 0;
}

int GetLastError(void) {
	return last_error;
}
