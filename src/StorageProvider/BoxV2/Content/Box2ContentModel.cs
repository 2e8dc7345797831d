/*
 * Holds one item as parsed from its JSON reply, with Children making folders a tree. Children
 * starts as an empty list, so it can be iterated or added to without a null check.
 */
using System;
using System.Collections.Generic;


namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2.Content
{
    class Box2ContentModel
    {
        public Box2ContentModel()
        {
            Children = new List<Box2ContentModel>();
        }

        public string Type { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public long Length { get; set; }
        public string JsonString { get; set; }

        public List<Box2ContentModel> Children { get; set; }

        public DateTime LastModified { get; set; }
    }
}
