/*
 * Picks the message views a novel line should go to from a GameUiPanel. Balloon lines use every
 * view, Monologue and Still use only the first, and any other type throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kuu.Core.NovelEngine;

public static class NovelViewHelper
{
    /// <summary>
    /// This is an iterator, so the panel lookup and the exception for an unsupported type happen
    /// only when the result is enumerated.
    /// </summary>
    public static IEnumerable<IKuuNovelMessageView> GetViews(NovelViewType viewType, GameUiPanel panel)
    {
        var messageViews = panel.GetMessageViews(viewType);

        switch (viewType) {
            case NovelViewType.Balloon:
                foreach (var view in messageViews) {
                    yield return view;
                }

                break;

            case NovelViewType.Monologue:
                // First() throws if the panel returns no views for this type.
                yield return messageViews.First();
                break;

            case NovelViewType.Still:
                yield return messageViews.First();
                break;
            
            default:
                throw new ArgumentException($"Unsupported {nameof(NovelViewType)}: {viewType}");
        }
    }

    public static IEnumerable<IKuuNovelMessageView> GetViews(ITalkHost host, GameUiPanel panel)
    {
        return GetViews(host.ViewType, panel);
    }
}
