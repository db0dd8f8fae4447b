/*
 * Stands in for newdev.dll, the Windows driver install API, on Linux: exports only
 * UpdateDriverForPlugAndPlayDevicesW, which Rendavan.Executor.CommandLauncher imports
 * (as UpdateDriverForPlugAndPlayDevices with CharSet.Unicode) for the INF and
 * INF_BY_COMPATIBLE_ID installs.
 *
 * The machine is the machine description file named by the environment variable
 * THININSTALLER_MACHINE. A driver installs when the .inf file exists and the machine has a device
 * with that hardware or compatible id (the id is a value of the machine description, or an item of
 * a comma-separated one: "id" or >id<, ignoring case). The install is recorded in the machine description
 * as <DriverInstall HardwareId="..." InfFile="..." Flags="..."/> before its closing root tag.
 * No restart is ever required.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <unistd.h>

#define MACHINE_VARIABLE "THININSTALLER_MACHINE"
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_DATA 13
#define ERROR_NO_SUCH_DEVINST 0xE000020B

/* UTF-16 as Mono passes a Unicode string, to UTF-8; backslashes become slashes when asked. */
static char *to_utf8(const unsigned short *text, int path)
{
	size_t length = 0, at = 0;
	while (text[length])
		length++;
	char *out = malloc(length * 3 + 1);
	for (size_t i = 0; i < length; i++) {
		unsigned int c = text[i];
		if (c < 0x80)
			out[at++] = (path && c == '\\') ? '/' : (char)c;
		else if (c < 0x800) {
			out[at++] = 0xC0 | (c >> 6);
			out[at++] = 0x80 | (c & 0x3F);
		} else {
			out[at++] = 0xE0 | (c >> 12);
			out[at++] = 0x80 | ((c >> 6) & 0x3F);
			out[at++] = 0x80 | (c & 0x3F);
		}
	}
	out[at] = 0;
	return out;
}

/* The whole file as text. */
static char *read_text(const char *file, size_t *size)
{
	FILE *in = fopen(file, "rb");
	if (!in)
		return NULL;
	size_t capacity = 4096, at = 0;
	char *text = malloc(capacity);
	int c;
	while ((c = fgetc(in)) != EOF) {
		if (at + 1 >= capacity)
			text = realloc(text, capacity *= 2);
		text[at++] = (char)c;
	}
	fclose(in);
	text[at] = 0;
	*size = at;
	return text;
}

/* Length of the text at "at" that spells the id ignoring case, with &amp; read as &; 0 if none. */
static size_t spells(const char *at, const char *id)
{
	const char *start = at;
	for (; *id; id++) {
		if (*id == '&' && strncmp(at, "&amp;", 5) == 0)
			at += 5;
		else if (*at && tolower((unsigned char)*at) == tolower((unsigned char)*id))
			at++;
		else
			return 0;
	}
	return at - start;
}

/* True when the XML text holds the id ignoring case as a whole value, "id" or >id<, or as an item
   of a comma-separated list of such a value (a device's ids as the inventory report lists them). */
static int holds(const char *text, const char *id)
{
	if (*id == 0)
		return 0;
	for (const char *at = text; *at; at++) {
		size_t length = spells(at, id);
		if (length == 0)
			continue;
		char before = (at == text) ? 0 : at[-1], after = at[length];
		if ((before == '"' || before == '>' || before == ',') && (after == '"' || after == '<' || after == ','))
			return 1;
	}
	return 0;
}

/* An XML attribute value. */
static void write_value(FILE *out, const char *value)
{
	for (; *value; value++)
		switch (*value) {
		case '&': fputs("&amp;", out); break;
		case '<': fputs("&lt;", out); break;
		case '"': fputs("&quot;", out); break;
		default: fputc(*value, out);
		}
}

int UpdateDriverForPlugAndPlayDevicesW(void *parent, const unsigned short *hardware_id,
	const unsigned short *inf_path, unsigned int flags, int *reboot_required)
{
	(void)parent;
	if (reboot_required)
		*reboot_required = 0;
	const char *machine_file = getenv(MACHINE_VARIABLE);
	if (!hardware_id || !inf_path || !machine_file) {
		errno = ERROR_INVALID_DATA;
		return 0;
	}

	char *id = to_utf8(hardware_id, 0), *inf = to_utf8(inf_path, 1);
	size_t size = 0;
	char *machine = read_text(machine_file, &size);
	int installed = 0;
	if (access(inf, F_OK) != 0 || !machine)
		errno = ERROR_FILE_NOT_FOUND;
	else if (!holds(machine, id))
		errno = ERROR_NO_SUCH_DEVINST;
	else {
		char *end = strrchr(machine, '<');
		FILE *out = fopen(machine_file, "wb");
		if (end && out) {
			fwrite(machine, 1, end - machine, out);
			fputs("  <DriverInstall HardwareId=\"", out);
			write_value(out, id);
			fputs("\" InfFile=\"", out);
			write_value(out, inf);
			fprintf(out, "\" Flags=\"%u\"/>\n", flags);
			fwrite(end, 1, size - (end - machine), out);
			installed = 1;
		} else
			errno = ERROR_FILE_NOT_FOUND;
		if (out)
			fclose(out);
	}
	free(id);
	free(inf);
	free(machine);
	return installed;
}
