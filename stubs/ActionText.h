/* Shared by the two native stand-ins (GscActions.c, ElleviaActions.c): the plain action text of
   the stand-ins, Name(Param: 1, Text: "abc"), in UTF-16 as the C# side hands it over. */
#include <stddef.h>
#include <stdint.h>

static int action_is_space(uint16_t c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n'; }

/* Trims text[0..length) to [*begin, *end) and tells whether that is an action, as the action
   stand-in (ElleviaAction.Create) reads one: a name, then "(", and ")" at the end. */
static int action_text_span(const uint16_t *text, size_t length, size_t *begin, size_t *end)
{
    size_t b = 0, e = length, i = 0;
    while (b < e && action_is_space(text[b])) b++;
    while (e > b && action_is_space(text[e - 1])) e--;
    *begin = b;
    *end = e;
    while (b + i < e && text[b + i] != '(') i++;
    return i > 0 && b + i < e && text[e - 1] == ')';
}
