/* Stand-in for AutoCAD's native accore.dll: the lisp symbol table behind acedPutSym and acedGetSym.
   A value is the handle of a managed ResultBuffer (ResultBuffer.UnmanagedObject). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define RTNORM 5100
#define RTERROR (-5001)

typedef struct sym { uint16_t *name; void *value; struct sym *next; } sym;
static sym *table;

static int same(const uint16_t *a, const uint16_t *b)
{
    for (; *a && *a == *b; a++, b++) ;
    return *a == *b;
}

static sym *find(const uint16_t *name)
{
    sym *s;
    for (s = table; s; s = s->next)
        if (same(s->name, name))
            return s;
    return NULL;
}

int acedPutSym(const uint16_t *name, void *value)
{
    sym *s = find(name);
    if (!s) {
        size_t n = 0;
        while (name[n]) n++;
        s = malloc(sizeof *s);
        s->name = malloc((n + 1) * sizeof *name);
        memcpy(s->name, name, (n + 1) * sizeof *name);
        s->next = table;
        table = s;
    }
    s->value = value;
    return RTNORM;
}

int acedGetSym(const uint16_t *name, void **value)
{
    sym *s = find(name);
    *value = s ? s->value : NULL;
    return s ? RTNORM : RTERROR;
}
