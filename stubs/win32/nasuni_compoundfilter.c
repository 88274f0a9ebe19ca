/* Stand-in for the native compound-event filter library (CompoundFilter.dll) that
 * MonitorService.Model.Filters.NativeMethods calls for the Nasuni plug-in. A plain pass-through:
 * every event queued by ProcessEvent comes back unchanged, in order, from FetchEvent; ProcessTimeout
 * has nothing to flush. Strings are UTF-16 (CharSet.Unicode); queued copies are malloc'd and handed
 * over to the caller of FetchEvent. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define RAW_EVENT_STRINGS 18

typedef struct
{
    int64_t timestamp;
    uint16_t *strings[RAW_EVENT_STRINGS]; /* _operation ... _share_name, in declaration order */
} RAW_EVENT;

typedef struct node
{
    RAW_EVENT event;
    struct node *next;
} node;

typedef struct
{
    node *head;
    node *tail;
} compound_filter;

static uint16_t *u16dup(const uint16_t *s)
{
    size_t n = 0;
    uint16_t *copy;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    copy = malloc((n + 1) * sizeof(uint16_t));
    if (copy)
        memcpy(copy, s, (n + 1) * sizeof(uint16_t));
    return copy;
}

void *CreateCompoundFilter(const uint16_t *deviceType)
{
    (void)deviceType;
    return calloc(1, sizeof(compound_filter));
}

void DestroyCompoundFilter(compound_filter *filter)
{
    node *n;
    int i;
    if (!filter)
        return;
    while ((n = filter->head) != NULL)
    {
        filter->head = n->next;
        for (i = 0; i < RAW_EVENT_STRINGS; i++)
            free(n->event.strings[i]);
        free(n);
    }
    free(filter);
}

void ProcessEvent(compound_filter *filter, RAW_EVENT event)
{
    node *n = calloc(1, sizeof(node));
    int i;
    if (!filter || !n)
    {
        free(n);
        return;
    }
    n->event.timestamp = event.timestamp;
    for (i = 0; i < RAW_EVENT_STRINGS; i++)
        n->event.strings[i] = u16dup(event.strings[i]);
    if (filter->tail)
        filter->tail->next = n;
    else
        filter->head = n;
    filter->tail = n;
}

void ProcessTimeout(compound_filter *filter)
{
    (void)filter;
}

char HasEvents(compound_filter *filter)
{
    return filter && filter->head ? 1 : 0;
}

RAW_EVENT FetchEvent(compound_filter *filter)
{
    RAW_EVENT event;
    node *n = filter ? filter->head : NULL;
    memset(&event, 0, sizeof(event));
    if (!n)
        return event;
    filter->head = n->next;
    if (!filter->head)
        filter->tail = NULL;
    event = n->event;
    free(n);
    return event;
}
