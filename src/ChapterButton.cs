/*
 * Component that exposes a ChapterInfo as a public field.
 */
using Kuu;

public class ChapterButton : CacheBehaviour
{
    public ChapterInfo mChapterInfo;
}
