/* Stand-in for the patch engine patchw32.torveza.dll, built into the bytes of the patcher's Dll
 * resource. It applies patches of its own plainest format, which carries whole new files:
 *
 *   TPATCH 1\n                 header
 *   <size> <name>\n<bytes>     one entry a file: decimal byte count, name below the update
 *                              folder ('\' or '/' separated), then exactly that many bytes
 *
 * RTPatchApply32(cmdline, callback, wait): cmdline is [-options] "update folder" "patch file";
 * -u puts back the files it changed when the run fails. It calls back 6 with the number of files,
 * then per file 9 (info), 2 (warning: the file is new), 7 (its name), 5 (progress, a pointer to
 * a value from 0 to 0x8000), 8 (done); 4 for an error and 0xE for a corrupt patch. A callback
 * that returns NULL stops the run. Returns 0 on success, non-zero on failure. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef void *(*callback_t)(int id, void *message);

struct entry {
	char *name;
	long size;
	const char *data;
	char *old;          /* what the file held before, for -u */
	long old_size;
	int existed, written;
};

static void to_slashes(char *s) {
	for (; *s; s++)
		if (*s == '\\')
			*s = '/';
}

static char *read_file(const char *path, long *size) {
	FILE *f = fopen(path, "rb");
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	*size = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *data = malloc(*size + 1);
	*size = (long)fread(data, 1, *size, f);
	fclose(f);
	return data;
}

static int write_file(const char *path, const char *data, long size) {
	char *dir = strdup(path);
	for (char *p = dir + 1; *p; p++)
		if (*p == '/') {
			*p = '\0';
			mkdir(dir, 0777);
			*p = '/';
		}
	free(dir);
	FILE *f = fopen(path, "wb");
	if (!f)
		return 0;
	int ok = fwrite(data, 1, size, f) == (size_t)size;
	return fclose(f) == 0 && ok;
}

/* Splits the command line into options and the two quoted or plain arguments. */
static int parse_cmdline(const char *cmdline, int *undo, char **folder, char **patch) {
	char *copy = strdup(cmdline), *p = copy;
	char *args[2] = { NULL, NULL };
	int count = 0;
	while (*p) {
		while (*p == ' ')
			p++;
		if (!*p)
			break;
		char *start = p;
		if (*p == '"') {
			start = ++p;
			while (*p && *p != '"')
				p++;
		} else {
			while (*p && *p != ' ')
				p++;
		}
		if (*p)
			*p++ = '\0';
		if (*start == '-' && count == 0) {
			if (strchr(start, 'u'))
				*undo = 1;
		} else if (count < 2) {
			args[count++] = strdup(start);
		}
	}
	free(copy);
	*folder = args[0];
	*patch = args[1];
	return count == 2;
}

static char *join(const char *folder, const char *name) {
	char *path = malloc(strlen(folder) + strlen(name) + 2);
	sprintf(path, "%s/%s", folder, name);
	to_slashes(path);
	return path;
}

static void *say(callback_t callback, int id, const char *format, const char *name) {
	char message[1024];
	snprintf(message, sizeof message, format, name);
	return callback(id, message);
}

unsigned int RTPatchApply32(const char *cmdline, callback_t callback, int wait) {
	int undo = 0;
	char *folder, *patch_path;
	long patch_size = 0;
	if (!parse_cmdline(cmdline, &undo, &folder, &patch_path))
		return 1;
	char *patch = read_file(patch_path, &patch_size);
	if (!patch) {
		say(callback, 4, "Could not open patch file %s", patch_path);
		return 2;
	}

	/* Reads every entry first, so a corrupt patch changes nothing. */
	struct entry *entries = NULL;
	int files = 0, corrupt = strncmp(patch, "TPATCH 1\n", 9) != 0;
	long at = 9;
	while (!corrupt && at < patch_size) {
		char *end = memchr(patch + at, '\n', patch_size - at), *name;
		long size = end ? strtol(patch + at, &name, 10) : -1;
		if (!end || size < 0 || *name != ' ' || end - name < 2 || end + 1 + size > patch + patch_size) {
			corrupt = 1;
			break;
		}
		entries = realloc(entries, (files + 1) * sizeof *entries);
		struct entry *e = &entries[files++];
		memset(e, 0, sizeof *e);
		e->name = strndup(name + 1, end - name - 1);
		e->size = size;
		e->data = end + 1;
		at = end + 1 + size - patch;
	}
	if (corrupt) {
		callback(0xE, NULL);
		return 3;
	}

	unsigned int result = 0;
	if (!callback(6, &files))
		result = 4;
	for (int i = 0; i < files && result == 0; i++) {
		struct entry *e = &entries[i];
		char *path = join(folder, e->name);
		int progress = 0;
		e->old = read_file(path, &e->old_size);
		e->existed = e->old != NULL;
		if (!say(callback, 9, "Applying File Patch for '%s'", e->name)
			|| (!e->existed && !say(callback, 2, "File '%s' is new", e->name))
			|| !callback(7, e->name) || !callback(5, &progress)) {
			result = 4;
		} else if (!(e->written = write_file(path, e->data, e->size))) {
			say(callback, 4, "Could not write '%s'", e->name);
			result = 5;
		} else {
			progress = 0x8000;
			if (!callback(5, &progress) || !callback(8, NULL))
				result = 4;
		}
		free(path);
	}

	if (result != 0 && undo) {
		for (int i = files - 1; i >= 0; i--) {
			struct entry *e = &entries[i];
			if (!e->written)
				continue;
			char *path = join(folder, e->name);
			if (e->existed)
				write_file(path, e->old, e->old_size);
			else
				remove(path);
			say(callback, 9, "Restored '%s'", e->name);
			free(path);
		}
	}
	return result;
}
