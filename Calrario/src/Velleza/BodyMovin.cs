/*
 * Reads an animation document from JSON text and walks it from the top down. Parse turns the text
 * into a Dynamic tree and hands it to ParseLayers, which goes through the root's "layers" list.
 * Each layer then passes through ParseLayer to ParseShapes, which steps over the layer's shapes
 * and over the entries of each shape's "it" list when it has one.
 */
namespace Velleza
{
    public class BodyMovin
    {
        public void Parse(string rawJson)
        {
            Dynamic json = Json.parse<Dynamic>(rawJson);
            ParseLayers(json);
        }
        void ParseLayers(Dynamic json)
        {
            var precompLayerCount = 0;
            int layerId;

            // ToList reads the named member of the root as a list. The asset pass below runs only
            // when "assets" has entries, while the layer pass at the end runs either way.
            var assetsData = json.ToList<object>("assets");
            var layers = json.ToList<object>("layers");
     
            if (assetsData.Count > 0)
            {
                for (var i = 0; i < layers.Count; i++)
                {
                    var layerData = layers[i] as Dynamic;
                    string refId = layerData["refId"] as string;
                    if (refId is not null)
                    {
                        for (var j = 0; j < assetsData.Count; j++)
                        {
                            var asset = assetsData[j] as Dynamic;
                            if (refId is object && refId == asset["id"])
                            {
                                precompLayerCount += asset.ToList<object>("layers").Count;
                                break;
                            }
                        }
                    }
                }
            }

            // Layers are handed on in document order.
            for (var i = 0; i < layers.Count; i++)
            {
              // The entry is cast with as, so an entry that is not a Dynamic arrives as null.
              ParseLayer(layers[i] as Dynamic);  
            }
        }

    void ParseLayer(Dynamic json)
    {
        ParseShapes(json);
    }


    void ParseShapes(Dynamic json)
    {
        var shapes = json.ToList<object>("shapes");

        // A layer without "shapes" is skipped, and so are the items of a shape without "it".
        if (shapes == null)
            return;
        for (var i = 0; i < shapes.Count; i++)
        {
            var shape = shapes[i] as Dynamic;
            var items = shape.ToList<object>("it");
            //for shape items
            var j = 0;
            while (items != null && j < items.Count)
            {
                var item = items[j] as Dynamic;

                    j++;
            }
        }
    }
    }
}
