/* Reads and changes the machine description for the C stand-ins (see machine.h). */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "machine.h"

static void trim(char *s)
{
    size_t n = strlen(s);
    while (n > 0 && isspace((unsigned char)s[n - 1]))
        s[--n] = 0;
    size_t start = strspn(s, " \t");
    memmove(s, s + start, n - start + 1);
}

int machine_load(machine *m)
{
    const char *path = getenv("FLASHMONITOR_MACHINE");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[700], section[64] = "";
    m->count = 0;
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f) && m->count < MACHINE_MAX)
    {
        trim(line);
        char *eq = strchr(line, '=');
        if (line[0] == '[' && line[strlen(line) - 1] == ']')
        {
            line[strlen(line) - 1] = 0;
            snprintf(section, sizeof section, "%s", line + 1);
        }
        else if (line[0] != ';' && eq && eq != line && section[0])
        {
            machine_entry *e = &m->entries[m->count++];
            *eq = 0;
            snprintf(e->section, sizeof e->section, "%s", section);
            snprintf(e->key, sizeof e->key, "%s", line);
            snprintf(e->value, sizeof e->value, "%s", eq + 1);
            trim(e->key);
            trim(e->value);
        }
    }
    fclose(f);
    return 1;
}

const char *machine_get(const machine *m, const char *section, const char *key)
{
    for (int i = 0; i < m->count; i++)
        if (!strcasecmp(m->entries[i].section, section) && !strcasecmp(m->entries[i].key, key))
            return m->entries[i].value;
    return NULL;
}

unsigned long long machine_num(const machine *m, const char *section, const char *key, unsigned long long fallback)
{
    const char *v = machine_get(m, section, key);
    return v && *v ? strtoull(v, NULL, 0) : fallback;
}

const char *machine_section_with(const machine *m, const char *key, int index)
{
    for (int i = 0; i < m->count; i++)
        if (!strcasecmp(m->entries[i].key, key) && index-- == 0)
            return m->entries[i].section;
    return NULL;
}

int machine_set(const char *section, const char *key, const char *value)
{
    const char *path = getenv("FLASHMONITOR_MACHINE");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f)
        return 0;
    char *out = NULL, line[700], name[700];
    size_t size = 0;
    FILE *o = open_memstream(&out, &size);
    int inside = 0, done = 0;
    while (fgets(line, sizeof line, f))
    {
        snprintf(name, sizeof name, "%s", line);
        trim(name);
        int header = name[0] == '[';
        if (header && inside && !done)
        {
            fprintf(o, "%s=%s\n", key, value);
            done = 1;
        }
        if (header)
        {
            name[strlen(name) - 1] = 0;
            inside = !strcasecmp(name + 1, section);
        }
        char *eq = strchr(name, '=');
        if (inside && !done && !header && eq && name[0] != ';')
        {
            *eq = 0;
            trim(name);
            if (!strcasecmp(name, key))
            {
                fprintf(o, "%s=%s\n", key, value);
                done = 1;
                continue;
            }
        }
        fputs(line, o);
    }
    if (inside && !done)
        fprintf(o, "%s=%s\n", key, value);
    fclose(f);
    fclose(o);
    f = fopen(path, "w");
    if (f)
    {
        fwrite(out, 1, size, f);
        fclose(f);
    }
    free(out);
    return f != NULL;
}
