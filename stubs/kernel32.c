/* Stand-in for the Windows kernel32 profile functions that IniFile imports:
 * WritePrivateProfileString and GetPrivateProfileString, reading and writing a real INI file
 * ("[section]" lines, then "key=value" lines). Built as libkernel32.so; Mono finds it on
 * LD_LIBRARY_PATH for [DllImport("kernel32")]. Section and key names match case-insensitively. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAXLINES 4096
#define LINELEN 1024

static int read_lines(const char *path, char lines[][LINELEN])
{
	FILE *f = fopen(path, "r");
	int n = 0;
	if (!f)
		return 0;
	while (n < MAXLINES && fgets(lines[n], LINELEN, f))
	{
		lines[n][strcspn(lines[n], "\r\n")] = 0;
		n++;
	}
	fclose(f);
	return n;
}

/* Returns 1 when line is the header of section. */
static int is_section(const char *line, const char *section)
{
	size_t len = strlen(section);
	return line[0] == '[' && strncasecmp(line + 1, section, len) == 0 && line[len + 1] == ']';
}

/* Returns the value part when line sets key, else NULL. */
static const char *key_value(const char *line, const char *key)
{
	size_t len = strlen(key);
	if (strncasecmp(line, key, len) == 0 && line[len] == '=')
		return line + len + 1;
	return NULL;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
	static char lines[MAXLINES][LINELEN];
	int n = read_lines(path, lines), i, insec = 0, at = -1, end = -1;
	FILE *f;
	for (i = 0; i < n; i++)
	{
		if (lines[i][0] == '[')
		{
			if (insec)
				break;
			insec = is_section(lines[i], section);
		}
		else if (insec && key_value(lines[i], key))
			at = i;
		if (insec)
			end = i + 1;
	}
	if (!(f = fopen(path, "w")))
		return 0;
	for (i = 0; i < n; i++)
	{
		if (i == at)
			fprintf(f, "%s=%s\n", key, val);
		else
			fprintf(f, "%s\n", lines[i]);
		if (i + 1 == end && at == -1)
			fprintf(f, "%s=%s\n", key, val);
	}
	if (end == -1)
		fprintf(f, "[%s]\n%s=%s\n", section, key, val);
	fclose(f);
	return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
	static char lines[MAXLINES][LINELEN];
	int n = read_lines(path, lines), i, insec = 0;
	const char *v = def ? def : "";
	for (i = 0; i < n; i++)
	{
		if (lines[i][0] == '[')
			insec = is_section(lines[i], section);
		else if (insec && key_value(lines[i], key))
		{
			v = key_value(lines[i], key);
			break;
		}
	}
	if (size <= 0)
		return 0;
	strncpy(ret, v, size - 1);
	ret[size - 1] = 0;
	return (int)strlen(ret);
}
