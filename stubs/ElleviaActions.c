/* Stand-in for ElleviaActions.dll, the target system's native action library, which can't be had.
   It holds no catalogue of actions: the one function ElleviaActionsDLL.cs calls keeps the plain
   action text of ActionText.h as it is and refuses what isn't one. */
#include <stdlib.h>
#include <string.h>
#include "ActionText.h"

/* A BSTR as the runtime frees it on 64-bit Linux: the block starts 8 bytes before the text, the
   byte length sits 4 bytes before it, a zero char ends it. */
static uint16_t *new_bstr(const uint16_t *text, size_t length)
{
    char *block = malloc(8 + length * 2 + 2);
    uint16_t *bstr = (uint16_t *)(block + 8);
    *(uint32_t *)(block + 4) = (uint32_t)(length * 2);
    memcpy(bstr, text, length * 2);
    bstr[length] = 0;
    return bstr;
}

/* Source action text in, target action text out (the same text); false for what isn't an action. */
uint8_t GCore_Action_ConvertGscActionTextToElleviaActionText(const uint16_t *gscActionPlain, uint16_t **elleviaActionPlain)
{
    size_t begin, end;
    *elleviaActionPlain = NULL;
    if (gscActionPlain == NULL) return 0;
    if (!action_text_span(gscActionPlain, *(const uint32_t *)((const char *)gscActionPlain - 4) / 2, &begin, &end)) return 0;
    *elleviaActionPlain = new_bstr(gscActionPlain + begin, end - begin);
    return 1;
}
