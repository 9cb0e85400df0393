// Stand-in additions for the pipe tools (App.BlockImporter, App.DrawingUtilities): a side database
// is disposable, Database.Insert copies a drawing into this one as a block definition, as AutoCAD's
// INSERT of a drawing file does, and each space keeps a draw order table. Not AutoCAD.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database : IDisposable
    {
        /// <summary>An in-memory drawing holds nothing to release.</summary>
        public void Dispose() { }

        /// <summary>
        /// Defines block blockName, base point 0,0, from the entities of source's model space,
        /// inside this database's newest transaction (which can undo it). Layers, linetypes and
        /// block definitions the copies use come along when this database lacks them; its own
        /// same-named ones are kept.
        /// </summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            if (Blocks.Has(blockName)) throw new ArgumentException("eDuplicateRecordName");
            var block = new BlockTableRecord { Name = blockName };
            Blocks.AddRecord(block, null);
            CopyEntities(dataBase, dataBase.ModelSpace, block);
            return block.ObjectId;
        }

        private void CopyEntities(Database source, BlockTableRecord from, BlockTableRecord to)
        {
            foreach (Entity e in from.Entities.Where(e => !e.IsErased))
            {
                Entity copy = CopyOf(source, e);
                to.AppendEntity(copy, null);
                if (e is BlockReference r)
                    foreach (AttributeReference a in r.AttributeCollection.Items.Where(x => !x.IsErased))
                        ((BlockReference)copy).AttributeCollection.Append((AttributeReference)CopyOf(source, a), null);
            }
        }

        private Entity CopyOf(Database source, Entity e)
        {
            Entity copy;
            switch (e)
            {
                case Line l: copy = new Line(l.StartPoint, l.EndPoint); break;
                case Polyline p:
                    var pl = new Polyline { Closed = p.Closed, ConstantWidth = p.ConstantWidth };
                    for (int i = 0; i < p.Points.Count; i++) pl.AddVertexAt(i, p.Points[i], p.Bulges[i], 0, 0);
                    copy = pl;
                    break;
                case Polyline2d p:
                    var p2 = new Polyline2d { Closed = p.Closed };
                    foreach (Vertex2d v in p.Vertices.Where(v => !v.IsErased)) p2.AppendVertex(new Vertex2d { Position = v.Position, Bulge = v.Bulge });
                    copy = p2;
                    break;
                case DBText t:
                    DBText text = t is AttributeDefinition d ? new AttributeDefinition { Tag = d.Tag, Constant = d.Constant }
                        : t is AttributeReference a ? new AttributeReference { Tag = a.Tag } : new DBText();
                    text.CopyTextFrom(t, default);
                    copy = text;
                    break;
                case BlockReference r:
                    var reference = new BlockReference(r.Position, BlockFrom(source, (BlockTableRecord)r.BlockTableRecord.Object)) { Rotation = r.Rotation };
                    reference.DynamicBlockReferencePropertyCollection.Items.Clear();
                    reference.DynamicBlockReferencePropertyCollection.Items.AddRange(Copies(r.DynamicBlockReferencePropertyCollection.Items));
                    copy = reference;
                    break;
                default: throw new NotSupportedException("eNotApplicable: cannot copy " + e.DxfName);
            }
            copy.LayerName = LayerFrom(source, e.LayerName);
            copy.LinetypeScale = e.LinetypeScale;
            return copy;
        }

        private static IEnumerable<DynamicBlockReferenceProperty> Copies(IEnumerable<DynamicBlockReferenceProperty> properties) =>
            properties.Select(p => new DynamicBlockReferenceProperty(p.PropertyName, p.Value, p.ReadOnly)).ToList();

        private ObjectId BlockFrom(Database source, BlockTableRecord from)
        {
            if (!Blocks.Has(from.Name))
            {
                var block = new BlockTableRecord { Name = from.Name, Origin = from.Origin };
                Blocks.AddRecord(block, null);
                block.DynamicProperties.AddRange(Copies(from.DynamicProperties));
                CopyEntities(source, from, block);
            }
            return Blocks[from.Name];
        }

        private string LayerFrom(Database source, string name)
        {
            if (Layers.Has(name)) return name;
            var from = (LayerTableRecord)source.Layers.Find(name);
            var layer = new LayerTableRecord { Name = name, Color = from.Color };
            string linetype = (from.LinetypeObjectId.Object as SymbolTableRecord)?.Name;
            if (linetype != null)
            {
                if (!Linetypes.Has(linetype)) Linetypes.AddRecord(new LinetypeTableRecord { Name = linetype }, null);
                layer.LinetypeObjectId = Linetypes[linetype];
            }
            Layers.AddRecord(layer, null);
            return name;
        }
    }

    public partial class Entity
    {
        /// <summary>The block table record (space or block) that owns the entity.</summary>
        public ObjectId BlockId => Owner is BlockTableRecord ? Owner.ObjectId : ObjectId.Null;
    }

    public partial class BlockTableRecord
    {
        private DrawOrderTable drawOrder;

        /// <summary>The record's draw order table, made on first use as AutoCAD does.</summary>
        public ObjectId DrawOrderTableId
        {
            get
            {
                if (drawOrder == null)
                {
                    drawOrder = new DrawOrderTable(this);
                    (Database ?? throw new InvalidOperationException("eNoDatabase")).Register(drawOrder, null);
                }
                return drawOrder.ObjectId;
            }
        }
    }

    /// <summary>
    /// The order a space's entities are drawn in, bottom first. Entities not yet moved keep their
    /// order of creation above those that were, so new ones are drawn on top.
    /// </summary>
    public partial class DrawOrderTable : DBObject
    {
        private readonly BlockTableRecord space;
        private List<Entity> moved = new List<Entity>();
        internal DrawOrderTable(BlockTableRecord space) { this.space = space; }

        private List<Entity> Full() =>
            moved.Concat(space.Entities.Except(moved)).Where(e => !e.IsErased && e.Owner == space).ToList();

        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask) => new ObjectIdCollection(Full().Select(e => e.ObjectId).ToArray());

        public void MoveToBottom(ObjectIdCollection entityIds)
        {
            CheckWrite();
            List<Entity> bottom = entityIds.Select(id => id.Object as Entity).ToList();
            if (bottom.Any(e => e == null || e.Owner != space)) throw new ArgumentException("eInvalidInput: not in this space");
            List<Entity> before = moved;
            moved = bottom.Concat(Full().Except(bottom)).ToList();
            Database.Log(() => moved = before);
        }
    }

    public partial class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> ids;
        public ObjectIdCollection(ObjectId[] values) { ids = values.ToList(); }
        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
