/* The machine description (stubs/machine.ini) as the C stand-ins read and change it: the INI file
 * named by FLASHMONITOR_MACHINE, read anew at every call. */
#ifndef MACHINE_H
#define MACHINE_H

#define MACHINE_MAX 512

typedef struct
{
    char section[64];
    char key[64];
    char value[512];
} machine_entry;

typedef struct
{
    int count;
    machine_entry entries[MACHINE_MAX];
} machine;

/* Reads the description; returns 0 when there is none. */
int machine_load(machine *m);
/* The value of key in section (both matched case-insensitively), or NULL. */
const char *machine_get(const machine *m, const char *section, const char *key);
/* The value as a number, or fallback when absent. */
unsigned long long machine_num(const machine *m, const char *section, const char *key, unsigned long long fallback);
/* The index-th section (in file order) that has key, or NULL past the last. */
const char *machine_section_with(const machine *m, const char *key, int index);
/* Sets key in section of the file, adding it when absent; returns 0 on failure. */
int machine_set(const char *section, const char *key, const char *value);

#endif
