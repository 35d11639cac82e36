/*
 * A loaded page of typed items. Create turns each resource of a loaded collection into an item of
 * the page's type, loaded with the environment but without an entity tag of its own (the
 * collection's tag stays with the collection), hands each to the load callback when there is one,
 * and keeps the collection's next link. MeshItemEnumerator walks a page and then, while there is
 * a next link, queries the following page.
 */
namespace Microsoft.LiveFX.Client {
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.LiveFX.ResourceModel;

internal sealed class MeshItemPage<TMeshItem> : List<TMeshItem>
    where TMeshItem : LiveItem, new() {
    internal Uri NextLink { get; private set; }

    internal static MeshItemPage<TMeshItem> Create<TResource>(ResourceCollection<TResource> resources, LiveOperatingEnvironment liveOperatingEnvironment, string eTag, MeshItemLoadCallback<TMeshItem> meshItemLoadCallback)
        where TResource : Resource, new() {
        MeshItemPage<TMeshItem> page = new MeshItemPage<TMeshItem>();
        page.NextLink = resources.NextLink;
        foreach (TResource resource in resources.Items) {
            TMeshItem item = new TMeshItem();
            ((LiveItem<TResource>)(object)item).Reload(new LiveItem<TResource>.LoadResult(resource, liveOperatingEnvironment, null));
            if (meshItemLoadCallback != null) {
                meshItemLoadCallback(item);
            }

            page.Add(item);
        }

        return page;
    }
}

internal sealed class MeshItemEnumerator<TMeshItem, TResource> : IEnumerable<TMeshItem>
    where TMeshItem : LiveItem, new()
    where TResource : Resource, new() {
    private readonly LiveOperatingEnvironment liveOperatingEnvironment;
    private readonly MeshItemPage<TMeshItem> page;

    internal MeshItemEnumerator(LiveOperatingEnvironment liveOperatingEnvironment, MeshItemPage<TMeshItem> page) {
        this.liveOperatingEnvironment = liveOperatingEnvironment;
        this.page = page;
    }

    public IEnumerator<TMeshItem> GetEnumerator() {
        foreach (TMeshItem item in this.page) {
            yield return item;
        }

        if (this.page.NextLink != null) {
            foreach (TMeshItem item in new LiveQuery<TMeshItem, TResource>(this.page.NextLink, this.liveOperatingEnvironment).Execute()) {
                yield return item;
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return this.GetEnumerator();
    }
}
}
