using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Collections.Generic;

using Brivelin.CyUtil;
using Brivelin.CyUtil.IO;
using Brivelin.CyMath;
using Brivelin.CyMath.Geo2D;
using Brivelin.CyMath.Geo3D;
using Brivelin.CyMath.Geo1D;
using Brivelin.CyCore;
using Brivelin.CyCore.Collections;
using Brivelin.CyGUI;
using Brivelin.CyGUI.Base;
using Brivelin.CyGUI.Drawing;
using Brivelin.CyAEC;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Elements.Layer;
using Brivelin.CyAEC.Elements.Roof;
using Brivelin.CyAEC.Elements.Wall;
using Brivelin.CyAEC.Elements.Stair;
using Brivelin.CyAEC.Elements.Stair.StairMath;
using Brivelin.CyAEC.Model;
using Brivelin.CyAEC.Elements.Openings;
using Brivelin.CyAEC.Elements.OpeningConstruction;
using Brivelin.CyCore.Guides;
using Brivelin.CyCore.Text;
using Brivelin.CyRoof;
using FenviVan.BatiAEC.Elements.Roof;

using Brivelin.PlugIns.AcpLoader;
using ab;
namespace AcpImport
{
    partial class ProjectImporter : AcpChunkFile
    {
        const string AcoExtension = ".aco";
        const string CygExtension = ".cyg";
        const string LibraryFolder = "*\\cadvilla\\";
        internal CyProgressDialog ProgressDialog;
        internal AcpImportData context;
        readonly int[] ObjectRecordSizes = new int[] { 0xD5, 0xD9 };
        readonly int[] ElementRecordSizes = new int[] { 0x60, 0x7C, 0x98, 0xA0 };
        readonly int[] StairRecordSizes = new int[] { 0xA1, 0xAD };
        const double MinWindowHeight = 0.25;
        const int MaxRecordSize = 0x10000;
        internal bool ImportRoofs(Document @as, int by)
        {
            if (@as == null || context == null)
                return false;

            RecordBlock @do = GetBlock(RoofChunkBase + (uint)(by * 0x10));
            if (@do == null)
                return true;

            BEnvironment dx = AECManager.GetEnvironment(@as);
            if (dx == null)
                return false;

            BinaryReader dy = @do.OpenReader();
            try
            {
                dy.BaseStream.Position = 0x8;
                int dz = dy.ReadInt32();
                for (int id = 0; id < dz; id++)
                {
                    long @if = dy.BaseStream.Position;
                    int @in = dy.ReadInt32();
                    dy.BaseStream.Position += 4;
                    if (@if + @in > dy.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BStory @is = context.GetStory(dy.ReadInt32());
                    if (@is == null || @is.CurrentFoil == null)
                    {
                        dy.BaseStream.Position = @if + @in;
                        continue;
                    }

                    dy.ReadInt32();
                    dy.ReadInt32();
                    int on = dy.ReadInt32();
                    int or = dy.ReadInt32();
                    ReadBool(dy);
                    int ss = dy.ReadInt32();
                    dy.ReadInt32();
                    int st = dy.ReadInt32();
                    dy.ReadInt32();
                    dy.ReadInt32();
                    dy.ReadInt32();
                    dy.ReadInt32();
                    dy.BaseStream.Position = @if + @in;

                    List<int> su = ReadIntList(dy);
                    List<int> sv = null;
                    if (ss > 0 && st > 0)
                        sv = ReadIntList(dy);

                    Poly2 sw = new Poly2();
                    sw.Closed = true;
                    int sx;
                    for (sx = 0; sx < on; sx++)
                        sw.AddPoint(ReadVector2(dy));

                    RoofShapeProperties sy = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseRoofShape), 0) as RoofShapeProperties;
                    if (sy == null)
                    {
                        sy = new RoofShapeProperties();
                        sy.ReadDefaults(new CyDialogDefaultsEventArgs(sy, false));
                    }
                    sy.Materials.InstantiateVisuMaterials(true);

                    Poly3 sz = new Poly3(sw, @is.CurrentFoil.WorkingPlane.PlanePoint.z);
                    sz.Translate(Offset);

                    BaseRoofShape ta = new BaseRoofShape(@as, @is, sz, sy, false);
                    long tb = dy.BaseStream.Position;
                    RoofData tc = ReadRoofData(dy);
                    dy.BaseStream.Position = tb + or;
                    ApplyRoofData(ta, sz, tc);
                    AddRoofTags(ta, sv ?? su);
                    ta.RebuildSurfaces(true);
                    FenviVan.BatiAEC.AECEvents.FireOnInsertBaseObject(ta, new FenviVan.BatiAEC.AECEventArgs(null, FenviVan.BatiAEC.eAECEventArgsDescription.Dependent));
                    ta.ConstructSolidGeometryEx(true, true);
                    @is.AddRoof(ta);
                    @as.Insert(ta, @is.CurrentFoil, Document.UndoMode.WithoutUndo);
                }
            }
            finally
            {
                @do.Close();
            }
            return true;
        }
        internal bool ImportDormers(Document @as, int by)
        {
            if (@as == null || context == null)
                return false;

            RecordBlock @do = GetBlock(DormerChunkBase + (uint)(by * 0x10));
            if (@do == null)
                return true;

            BEnvironment dx = AECManager.GetEnvironment(@as);
            if (dx == null)
                return false;

            BinaryReader dy = @do.OpenReader();
            try
            {
                dy.BaseStream.Position = 0x8;
                int dz = dy.ReadInt32();
                for (int id = 0; id < dz; id++)
                {
                    long @if = dy.BaseStream.Position;
                    int @in = dy.ReadInt32();
                    int @is = dy.ReadInt32();
                    if (@if + @is > dy.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BStory on = context.GetStory(dy.ReadInt32());
                    if (on == null || on.CurrentFoil == null)
                    {
                        dy.BaseStream.Position = @if + @is;
                        continue;
                    }

                    int or = dy.ReadInt32();
                    dy.ReadInt32();
                    int ss = dy.ReadInt32();
                    List<Vector2> st = new List<Vector2>(Math.Max(0, Math.Min(ss, 12)));
                    int su;
                    for (su = 0; su < 12; su++)
                    {
                        if (su < ss)
                        {
                            Vector2 sv = ReadVector2(dy);
                            sv.Translate(new Vector2(Offset));
                            st.Add(sv);
                        }
                        else
                            SkipEightBytes(dy);
                    }
                    dy.ReadSingle(); dy.ReadSingle();
                    SkipBytes(dy, 4);
                    int sw = dy.ReadInt32();
                    int sx = dy.ReadInt32();
                    int sy = dy.ReadInt32();
                    dy.ReadInt32(); dy.ReadInt32(); dy.ReadInt32();
                    if (@in > 160)
                        dy.ReadInt32();

                    dy.BaseStream.Position = @if + @in;
                    SkipBytes(dy, sw);
                    List<int> sz = null;
                    if (sx > 0 && sy > 0)
                        sz = ReadIntList(dy);

                    dy.BaseStream.Position = @if + @is;

                    eDormerTypes ta;
                    if (or == 0) ta = eDormerTypes.Flat;
                    else if (or == 1) ta = eDormerTypes.Shed;
                    else if (or == 2) ta = eDormerTypes.Gable;
                    else if (or == 3) ta = eDormerTypes.Pentagon;
                    else if (or == 4) ta = eDormerTypes.Trapezoid;
                    else if (or == 5) ta = eDormerTypes.Triangle;
                    else if (or == 6) ta = eDormerTypes.Segmental;
                    else
                    {
                        context.AddWarningUnique(ResourceHelper.GetString("strDormerType7NotSupported"), true);
                        continue;
                    }

                    BasePropertiesCollList tb = new BasePropertiesCollList();

                    DormerShapeProperties tc = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseDormerShape), (int)ta, typeof(DormerShapeProperties)) as DormerShapeProperties;
                    if (tc == null)
                    {
                        tc = new DormerShapeProperties(ta);
                        tc.ReadDefaults(new CyDialogDefaultsEventArgs(tc, false));
                    }
                    if (tc.Materials.Count == 0)
                        tc.CreateDefaultMaterials();
                    tc.Materials.InstantiateVisuMaterials(true);
                    tb.Add(tc);

                    Array td = Enum.GetValues(typeof(WallLocation));
                    foreach (object te in td)
                    {
                        BaseWallProperties tf = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseDormerShape), (int)te, typeof(BaseWallProperties)) as BaseWallProperties;
                        if (tf == null)
                        {
                            tf = new BaseWallProperties(typeof(BaseDormer), (int)te, false);
                            tf.ReadDefaults(new CyDialogDefaultsEventArgs(tf, false));
                        }
                        if (tf.Materials.Count == 0)
                            tf.CreateDefaultMaterials();
                        tf.Materials.InstantiateVisuMaterials(true);
                        tb.Add(tf);

                        BaseLayoutProperties tg = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseDormerShape), (int)te, typeof(BaseLayoutProperties)) as BaseLayoutProperties;
                        if (tg == null)
                        {
                            tg = new BaseLayoutProperties(typeof(BaseDormer), (int)te, false);
                            tg.ReadDefaults(new CyDialogDefaultsEventArgs(tg, false));
                        }
                        if (tg.Materials.Count == 0)
                            tg.CreateDefaultMaterials();
                        tg.Materials.InstantiateVisuMaterials(true);
                        tb.Add(tg);
                    }

                    List<AECRoofSurface> th = new List<AECRoofSurface>();

                    RoofSection ti = null;
                    Type tj = typeof(BaseDormerShape);
                    foreach (IBaseObject ua in on.CurrentFoil)
                    {
                        BaseObject tk = ua as BaseObject;
                        BaseRoofSurface tl = tk as BaseRoofSurface;
                        if (tl != null)
                        {
                            object tm = tl.FindParent(tj);
                            if (tm == null && tl.RoofSurface != null)
                                th.Add(tl);
                        }
                    }

                    Ray tn = new Ray(new Vector3(st[0], 1000), Vector3.negativeUnitZ);
                    Vector3 to = new Vector3();
                    AECRoofSurface tp = BaseRoofShape.PickRoofSurface(th, tn, ref to);
                    if (tp != null)
                        ti = tp.ParentRoofSectionData;
                    if (ti != null)
                    {
                        Line3 tq = ti.ReferenceEdge;
                        Vector3 tr = tq.p2 - tq.p1;
                        Matrix34 ts = Matrix34.Translation(-tq.p1.x, -tq.p1.y, -tq.p1.z) *
                              Matrix34.RotationZ(Util.Atan2(tr.y, tr.x));
                        Vector2 tt = ts.MultPointUV(st[0].x, st[0].y, 0);

                        tc.IsCursoring = false;
                        tc.ParentSection = ti;
                        tc.LocalPosition = tt;
                        tc.Width = st[0].GetDistanceTo(st[1]);

                        BaseDormerShape tu = new BaseDormerShape(@as, ti, false, tb);
                        tu.CreateShapeStructure();
                        AECElement tv = tu.GetSectionElement(ti);
                        if (tv != null)
                        {
                            tu.InsertIntoRoof(tv);
                            @as.Insert(tu, on.CurrentFoil, Document.UndoMode.WithoutUndo);
                        }
                        AddDormerTags(tu, sz);
                    }
                }
            }
            finally
            {
                @do.Close();
            }
            return true;
        }
        internal bool ImportStairs(Document @as, int by)
        {
            if (@as == null || context == null)
                return false;

            RecordBlock @do = GetBlock(StairChunkBase + (uint)(by * 0x10));
            if (@do == null)
                return true;

            BinaryReader dx = @do.OpenReader();
            try
            {
                dx.BaseStream.Position = 0x8;
                int dy = dx.ReadInt32();
                for (int dz = 0; dz < dy; dz++)
                {
                    long id = dx.BaseStream.Position;

                    int @if = dx.ReadInt32();
                    if (!IsValidRecordSize(@if, StairRecordSizes))
                        @if = SeekValidRecordSize(dx, StairRecordSizes, SeekLimit);
                    if (@if < 0 || @if > MaxRecordSize)
                        break;

                    dx.ReadInt32();

                    if (id + @if > dx.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BStory @in = context.GetStory(dx.ReadInt32());
                    if (@in == null || @in.CurrentFoil == null)
                    {
                        dx.BaseStream.Position = id + @if;
                        continue;
                    }

                    dx.ReadInt32();
                    int @is = dx.ReadInt32();
                    ReadBool(dx);
                    int on = dx.ReadInt32();
                    Vector2 or = ReadVector2(dx);
                    Vector2 ss = ReadVector2(dx);
                    Vector2 st = ReadVector2(dx);
                    dx.BaseStream.Position += 5;
                    int su = dx.ReadInt32();
                    if (on < 0 || on == 12 || on == 13 || on > 15)
                    {
                        if (on == 12)
                            context.AddWarning(ResourceHelper.GetString("strStairType12NotSupported"));
                        else if (on == 13)
                            context.AddWarning(ResourceHelper.GetString("strStairType13NotSupported"));
                        else
                            context.AddWarning(ResourceHelper.GetString("strStairTypeUnknownNotSupported"));
                        dx.BaseStream.Position = id + @if + @is + su;
                        continue;
                    }

                    double sv;
                    TextData sw = ReadTextDataWithAngle(dx, out sv);
                    Vector2 sx = ReadVector2(dx);
                    bool sy = ReadBool(dx);
                    ReadBool(dx);
                    ReadBool(dx);
                    if (@if >= 153)
                        dx.ReadInt32();
                    if (@if >= 161)
                    {
                        ReadBool(dx);
                        dx.ReadInt32();
                    }
                    dx.BaseStream.Position = id + @if;
                    List<int> sz = ReadIntList(dx);

                    BaseStairProperties ta = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseStair), 0) as BaseStairProperties;
                    if (ta == null)
                    {
                        ta = new BaseStairProperties(typeof(BaseStair), 0);
                        ta.ReadDefaults(new CyDialogDefaultsEventArgs(ta, false));
                    }
                    ta.Materials.InstantiateVisuMaterials(true);

                    BaseStairProperties tb = ta.Clone() as BaseStairProperties;
                    this.SetStairInput(tb, on, or, ss, st, @in.CurrentFoil.WorkingPlane.PlanePoint.z);
                    ReadStairProperties(tb, on, dx);

                    if (tb.StairType == eStairType.ByRiserAndTreadCount || tb.StairType == eStairType.ByHeightAndGoing)
                    {
                        StaircaseBase tc = new StaircaseBase(tb);
                        if (tc.CreateCurves(true, false))
                        {
                            tb.StairLength = tc.CurveWalkingLine.Lenght;
                            int td = 0;
                            double te = 0, tf = 0;
                            if (StaircaseBase.ComputeOptimumRiseToRunRatio(tb.StairHeight, tb.StairLength, ref td, ref te, ref tf))
                            {
                                tb.StairSteps = td;
                                tb.Going = tf;
                                tb.StepHeight = te;
                            }
                        }
                    }
                    else
                        tb.StairSteps = 0;

                    BaseStair tg = new BaseStair(@as, @in, tb);
                    tg.Tag = new ObjectTagList(5);
                    AddStairTags(tg, sz);

                    TextProperties th = new TextProperties(typeof(BStairText), 0);
                    th.ReadDefaults(new CyDialogDefaultsEventArgs(th, false));
                    th.Angle = sv;
                    th.TextData.CopyValuesFrom(sw);
                    th.CreateFontObject();
                    BStairText ti = new BStairText(@as, tg, null, th);

                    @as.Insert(tg, @in.CurrentFoil, Document.UndoMode.WithoutUndo);

                    tg.CreateAndInsertAperture();

                    if (!sy)
                    {
                        @as.ViewManRemove(ti, false);
                        ti.ChildTextProps.AutoPlace = false;
                        ti.TextProps.Angle = sv;
                        ti.Transformation.Reset();
                        ti.Transformation.MoveTo(new Vector2(Offset) + sx);
                        @as.ViewManInsert(ti, false);
                    }

                    dx.BaseStream.Position = id + @if + @is + su;
                }
            }
            finally
            {
                @do.Close();
            }
            return true;
        }
        internal bool ImportCeilingHoles(Document @as, int by)
        {
            if (@as == null || context == null)
                return false;

            RecordBlock @do = GetBlock(CeilingHoleChunkBase + (uint)(by * 0x10));
            if (@do == null)
                return true;

            BinaryReader dx = @do.OpenReader();
            try
            {
                dx.BaseStream.Position = 0x8;
                int dy = dx.ReadInt32();
                for (int dz = 0; dz < dy; dz++)
                {
                    long id = dx.BaseStream.Position;
                    int @if = dx.ReadInt32();
                    dx.ReadInt32();
                    if (!IsValidRecordSize(@if, CeilingHoleChunkBase))
                    {
                        @if = SearchValidRecordSize(dx, id, CeilingHoleChunkBase);
                        if (@if < 0)
                            break;
                        dx.ReadInt32();
                    }

                    if (id + @if > dx.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BFoil @in = context.GetStoryFoil(dx.ReadInt32());
                    int @is = dx.ReadInt32();
                    if (@in == null)
                    {
                        dx.BaseStream.Position = id + @if + @is;
                        continue;
                    }

                    dx.ReadInt32();
                    dx.BaseStream.Position = id + @if;
                    Poly2 on = ReadPoly(dx, null);
                    if (on == null)
                        break;

                    on.Translate(Offset.x, Offset.y);

                    BaseCeiling or = null;
                    BEnvironment ss = AECManager.GetEnvironment(@as);
                    if (ss != null)
                        or = ss.GetObjectAtPos(ObjectSearchScope.StoryAndViews, @in, typeof(BaseCeiling), on.GetCentroid()) as BaseCeiling;
                    if (or != null)
                    {
                        BasePropertiesCollList st = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseHole), 1);
                        if (st.Count == 0)
                            st.Add(new BaseHoleProperties(HoleType.POLY_HOLE));

                        double su = @in.WorkingPlane.PlanePoint.z + or.CeilingProps.Level + 0.5 * or.CeilingProps.Thickness;
                        Vector3 sv = new Vector3(on.GetCenter(), su);
                        BBox2 sw = on.GetBBox();
                        on.Translate(-sw.min.x - 0.5 * sw.Width, -sw.min.y - 0.5 * sw.Height);

                        BaseOpeningElementContour sx = new BaseOpeningElementContour();
                        sx.Origin.CopyValuesFrom(on.Points[0]);
                        sx.AddPoly(on);

                        Transform3D sy = new Transform3D();
                        sy.Move(sv);

                        BaseHole sz = new BaseHole(@as, or, sx, sy, Vector3.unitZ, st, HoleType.POLY_HOLE, false);

                        @as.ViewManRemove(or, false);
                        or.AddChildElement(sz, false);
                        @as.Insert(sz, @in, Document.UndoMode.WithoutUndo);
                        @as.ViewManInsert(or, false);
                        sz.AddOpeningToFloorAbove();
                    }

                    dx.BaseStream.Position = id + @if + @is;
                }
            }
            finally
            {
                @do.Close();
            }
            return true;
        }
        internal bool ImportGuides(Document @as, int by)
        {
            if (@as == null || context == null)
                return false;

            RecordBlock @do = GetBlock(0x60000u + (uint)(by * 0x10));
            if (@do == null)
                return true;

            BinaryReader dx = @do.OpenReader();
            try
            {
                dx.BaseStream.Position = 0x8;
                int dy = dx.ReadInt32();
                for (int dz = 0; dz < dy; dz++)
                {
                    long id = dx.BaseStream.Position;
                    int @if = dx.ReadInt32();
                    if (id + @if > dx.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    bool @in = dx.ReadBoolean();
                    Vector2 @is = ReadVector2(dx);
                    Vector2 on = ReadVector2(dx);
                    int or = dx.ReadInt16();
                    Color ss = ReadColorArgb(dx);
                    int st = dx.ReadByte();
                    dx.BaseStream.Position += 4;

                    BFoil su = context.GetStoryFoil(st);
                    if (su == null)
                    {
                        dx.BaseStream.Position = id + @if;
                        continue;
                    }

                    GuideProperties sv = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BGuide), 0) as GuideProperties;
                    if (sv == null)
                    {
                        sv = new GuideProperties();
                        sv.ReadDefaults(new CyDialogDefaultsEventArgs(sv, false));
                    }
                    sv.GuideType = GuideType.ToPoint;
                    sv.LineType = GuideLineType.Dashed;
                    sv.LineProps.PenStyle = GetPenStyle(or);
                    sv.LineProps.LineColor = ss;

                    Vector3 sw = new Vector3(@is, su.WorkingPlane.PlanePoint.z);
                    sw.Translate(Offset);
                    Vector3 sx = new Vector3(on, su.WorkingPlane.PlanePoint.z);
                    sx.Translate(Offset);

                    GuideLineExtensionType sy = @in ? GuideLineExtensionType.Ray : GuideLineExtensionType.Single;

                    BGuide sz = new BGuide(@as, false, GuideType.ToPoint, sy, GuideLineType.Dashed, sv, sw, sx);
                    @as.Insert(sz, su, Document.UndoMode.WithoutUndo);

                    dx.BaseStream.Position = id + @if;
                }
            }
            finally
            {
                @do.Close();
            }

            return true;
        }
        internal bool ImportTexts(Document @as, int by)
        {
            if (@as == null || context == null)
                return false;

            RecordBlock @do = GetBlock(AcpChunkFile.TextChunkBase + (uint)(by * 0x10));
            if (@do == null)
                return true;

            BinaryReader dx = @do.OpenReader();
            try
            {
                dx.BaseStream.Position = 0x8;
                int dy = dx.ReadInt32();
                for (int dz = 0; dz < dy; dz++)
                {
                    long id = dx.BaseStream.Position;
                    int @if = dx.ReadInt32();
                    if (id + @if > dx.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    double @in;
                    TextData @is = ReadTextDataWithAngle(dx, out @in);
                    Vector2 on = ReadVector2(dx);
                    int or = dx.ReadByte();
                    dx.BaseStream.Position += 4;
                    int ss = dx.ReadInt32();

                    BFoil st = context.GetStoryFoil(or);
                    if (st == null)
                    {
                        dx.BaseStream.Position = id + @if + ss + 1;
                        continue;
                    }

                    dx.BaseStream.Position += 8;
                    string su = ReadFixedString(dx, ss + 1);

                    TextProperties sv = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BText), 0) as TextProperties;
                    if (sv == null)
                    {
                        sv = new TextProperties(typeof(BText), 0);
                        sv.ReadDefaults(new CyDialogDefaultsEventArgs(sv, false));
                    }

                    sv.Text = su;
                    sv.Angle = @in;
                    sv.TextData.CopyValuesFrom(@is);
                    sv.CreateFontObject();

                    Vector3 sw = new Vector3(@on, st.WorkingPlane.PlanePoint.z);
                    sw.Translate(Offset);

                    BText sx = new BText(@as, null, false, sw, sv);
                    @as.Insert(sx, st, Document.UndoMode.WithoutUndo);

                    dx.BaseStream.Position = id + @if + ss + 1;
                }
            }
            finally
            {
                @do.Close();
            }
            return true;
        }
        internal bool ImportOpenings(Document document, int storyIndex, uint chunkBase)
        {
            if (document == null || context == null)
                return false;

            uint chunkId = chunkBase + (uint)(storyIndex * 0x10);
            RecordBlock block = GetBlock(chunkId);
            if (block == null)
                return true;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    reader.ReadInt32();
                    if (!IsValidRecordSize(size, chunkBase))
                    {
                        size = SearchValidRecordSize(reader, start, chunkBase);
                        if (size < 0)
                            break;
                        reader.ReadInt32();
                    }

                    int openingType = reader.ReadInt32();
                    switch (openingType)
                    {
                        default: context.AddWarning(string.Format(ResourceHelper.GetString("strWarningUnknownOpening"), openingType)); continue;
                        case 2: ImportWindow(document, null, reader); continue;
                        case 3: this.ImportDoor(document, reader); continue;
                    }
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool ImportLibraryNames()
        {
            if (context == null)
                return false;

            RecordBlock block = GetBlock(LibraryChunk);
            if (block == null)
                return false;

            context.Textures.Clear();
            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    long end = start + size;

                    short id = reader.ReadInt16();
                    reader.ReadInt16();
                    ReadBool(reader);

                    reader.ReadInt32();
                    int nameLength = (int)(end - reader.BaseStream.Position);
                    string name = ReadFixedString(reader, nameLength);
                    if (!name.Contains(".aco"))
                        context.Textures.Add(new NamedFile((int)id, name));
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool SkipRecords()
        {
            if (context == null)
                return false;

            RecordBlock block = GetBlock(RecordChunk);
            if (block == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.ReadInt32();
                reader.ReadInt32();

                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;

                    int size = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    int tailLength = reader.ReadInt32();
                    if (start + size + tailLength > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    reader.BaseStream.Position = start + size + tailLength;
                }
            }
            finally
            {
                block.Close();
            }

            return true;
        }
        internal bool ImportOpeningGroups(Document document, int storyIndex)
        {
            if (document == null)
                return false;

            RecordBlock block = GetBlock(0x30000u + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32(); SkipBlock28(reader);
                reader.BaseStream.Position += 13;
                reader.ReadInt32();
                int count = reader.ReadInt32();
                int skipLength = reader.ReadInt32();
                reader.ReadSingle(); reader.ReadInt32(); reader.ReadInt32(); reader.BaseStream.Position += 4;
                reader.BaseStream.Position += skipLength;
                for (int index = 0; index < count; index++)
                    this.ReadOpeningGroup(reader, storyIndex, null);
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool ValidateRecords(Document document)
        {
            if (document == null)
                return false;

            RecordBlock block = GetBlock(RecordChunk);
            if (block == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    reader.BaseStream.Position += 8;
                    reader.ReadInt32();
                    int tailLength = reader.ReadInt32();
                    reader.BaseStream.Position += tailLength;
                }
            }
            catch (Exception ex)
            {
                Logging.Log(this, ex);
                return false;
            }
            finally
            {
                block.Close();
            }

            return true;
        }
        internal bool ImportRoomLabels(Document document)
        {
            if (document == null)
                return false;

            RecordBlock block = GetBlock(RoomLabelChunk);
            if (block == null)
                return false;

            BEnvironment environment = AECManager.GetEnvironment(document);
            if (environment == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    reader.BaseStream.Position += 4;
                    BFoil foil = context.GetStoryFoil(reader.ReadInt32());
                    int nameLength = reader.ReadInt32();
                    int tailLength = reader.ReadInt32();
                    if (foil == null)
                    {
                        reader.BaseStream.Position = start + size + nameLength + tailLength;
                        continue;
                    }

                    int roomId = reader.ReadInt32();
                    BRoom room = FindRoom(foil, roomId);
                    RoomProperties roomProperties = room != null ? room.Props : null;
                    if (room == null || roomProperties == null)
                    {
                        reader.BaseStream.Position = start + size + nameLength + tailLength;
                        continue;
                    }
                    BRoomText roomText = room.FindChildText();
                    ChildTextProperties childTextProperties = roomText != null ? roomText.ChildTextProps : null;
                    TextProperties textProperties = roomText != null ? roomText.TextProps : null;
                    if (roomText == null || childTextProperties == null || textProperties == null)
                    {
                        reader.BaseStream.Position = start + size + nameLength + tailLength;
                        continue;
                    }

                    document.ViewManRemove(roomText, false);

                    double angle;
                    TextData textData = ReadTextDataWithAngle(reader, out angle);
                    textProperties.Angle = angle;
                    textProperties.TextData.CopyValuesFrom(textData);
                    textProperties.CreateFontObject();

                    RoomLabelProperties labelProperties = room.LabelProps;
                    if (labelProperties != null)
                        labelProperties.RoomLabels = GetRoomLabelFlags(reader.ReadInt32());
                    else
                        reader.BaseStream.Position += 4;

                    Vector2 position = ReadVector2(reader);
                    childTextProperties.AutoPlace = false;
                    roomText.Transformation.MoveTo(new Vector2(Offset) + position);
                    reader.BaseStream.Position += 4;
                    reader.BaseStream.Position += 4;

                    reader.BaseStream.Position = start + size;
                    roomProperties.ObjectName = ReadFixedString(reader, nameLength);

                    reader.BaseStream.Position = start + size + nameLength + tailLength;

                    roomText.FireAppliedData(null);
                    document.ViewManInsert(roomText, false);
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        Vector3 Offset { get; }
        BaseOpening CreateWindow(Document document, BinaryReader reader, BStory story, Vector3 position)
        {
            if (document == null || context == null || reader == null || !reader.BaseStream.CanRead)
                return null;

            BEnvironment environment = AECManager.GetEnvironment(document);
            if (environment == null)
                return null;

            BaseOpening opening = null;
            int magic = reader.ReadInt32();
            reader.ReadInt32();
            if (magic == 0xFEBE)
            {
                bool hasObjectFile = ReadBool(reader);
                bool isRoofWindow = ReadBool(reader);
                reader.ReadUInt32();
                if (hasObjectFile)
                {
                    if (isRoofWindow)
                    {
                        reader.ReadInt32(); ReadBool(reader); ReadBool(reader); ReadBool(reader); ReadBool(reader);
                        reader.ReadSingle(); reader.ReadSingle(); reader.ReadSingle(); reader.ReadSingle();
                        float width = reader.ReadSingle(); float height = reader.ReadSingle(); reader.ReadSingle();
                        int filePathLength = reader.ReadInt32();
                        string filePath = ReadFixedString(reader, filePathLength);

                        BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseRoofWindow), 0);
                        if (propertiesList == null)
                            return null;

                        BaseRoofWindowProperties roofWindowProperties = propertiesList.GetTypedObject(typeof(BaseRoofWindowProperties)) as BaseRoofWindowProperties;
                        if (roofWindowProperties == null)
                            return null;

                        roofWindowProperties.Width = Util.Round(width);
                        roofWindowProperties.Height = Util.Round(height);

                        string fileName = Path.GetFileName(filePath).ToLower();
                        string objectFile = Path.Combine(LibraryFolder, fileName.Replace(".aco", CygExtension));
                        IFileTypeCategory category = IOManager.IOCategories[AECCategoryType.BaseRoofWindow];
                        if (PathListItem.IsRelativePath(objectFile) && category != null)
                            roofWindowProperties.ObjectFile = category.DefaultPaths.GetAbsolutePath(objectFile);
                        else
                            roofWindowProperties.ObjectFile = objectFile;

                        Vector3 normal = null;
                        BaseRoofCrease crease = null;
                        BaseObjectCollList creases = environment.GetObjects(ObjectSearchScope.StoryAndViews, story.Building, typeof(BaseRoofCrease), true);
                        foreach (IBaseObject item in creases)
                        {
                            BaseRoofCrease candidate = item as BaseRoofCrease;
                            CyRoofCrease creaseReference = candidate.CreaseProperties.Data.CreaseReference as CyRoofCrease;
                            if (creaseReference != null && creaseReference.Surfaces.Count > 0)
                                foreach (Poly3 surface in creaseReference.Surfaces)
                                    if (surface.IsPointInside(position, true, true))
                                    {
                                        Plane plane = surface.GetPolygonPlane();
                                        normal = plane.Normal.Inverted();
                                        crease = candidate;
                                        break;
                                    }
                            if (crease != null)
                                break;
                        }
                        if (crease == null)
                            return null;

                        document.ViewManRemove(crease.ParentRoofShape, false);
                        Transform3D transform = new Transform3D();
                        transform.RotateZ(BaseOpening.GetNormalRotationZ(normal));
                        transform.MoveTo(position);
                        BaseRoofWindow roofWindow = new BaseRoofWindow(document, crease.ParentRoofShape, transform, normal, propertiesList, false);
                        crease.ParentRoofShape.AddChildElement(roofWindow, false);
                        document.Insert(roofWindow, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                        document.ViewManInsert(crease.ParentRoofShape, false);
                        opening = roofWindow;
                    }
                    else
                    {
                        BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseWindow), 0);
                        if (propertiesList == null)
                            return null;

                        BaseWindowProperties windowProperties = propertiesList.GetTypedObject(typeof(BaseWindowProperties)) as BaseWindowProperties;
                        SillProperties sillProperties = propertiesList.GetTypedObject(typeof(SillProperties)) as SillProperties;
                        if (windowProperties == null || sillProperties == null)
                            return null;

                        bool flagA = ReadBool(reader);
                        bool flagB = ReadBool(reader);
                        bool noInsideSill = ReadBool(reader);
                        bool noOutsideSill = ReadBool(reader);
                        sillProperties.Inside.Type = noInsideSill ? SillType.None : SillType.Custom1;
                        sillProperties.Outside.Type = noOutsideSill ? SillType.None : SillType.Custom1;

                        windowProperties.Width = Util.Round(reader.ReadSingle());
                        windowProperties.Height = Util.Round(reader.ReadSingle());
                        windowProperties.ParapetHeight = AddFloorHeight(story, Util.Round(reader.ReadSingle()));
                        position.z += windowProperties.ParapetHeight + 0.5 * windowProperties.Height;

                        int filePathLength = reader.ReadInt32();
                        string filePath = ReadFixedString(reader, filePathLength);
                        string fileName = Path.GetFileName(filePath).ToLower();
                        string objectFile = Path.Combine(LibraryFolder, fileName.Replace(".aco", CygExtension));
                        IFileTypeCategory category = IOManager.IOCategories[AECCategoryType.BaseWindow];
                        if (PathListItem.IsRelativePath(objectFile) && category != null)
                            windowProperties.ObjectFile = category.DefaultPaths.GetAbsolutePath(objectFile);
                        else
                            windowProperties.ObjectFile = objectFile;

                        int firstSkipLength = reader.ReadInt32();
                        reader.BaseStream.Position += firstSkipLength;
                        int secondSkipLength = reader.ReadInt32();
                        reader.BaseStream.Position += secondSkipLength;

                        BaseWall wall = environment.GetObjectAtPos(ObjectSearchScope.StoryAndViews, story.CurrentFoil, typeof(BaseWall), new Vector2(position)) as BaseWall;
                        if (wall == null)
                            return null;

                        Vector3 normal = wall.WallSides[WallSideType.Side2].GetNormal();
                        Vector3 foot = wall.CenterLine.PerpendicularPoint(position);
                        position.x = foot.x;
                        position.y = foot.y;

                        Transform3D transform = new Transform3D();
                        transform.RotateZ(BaseOpening.GetNormalRotationZ(normal));
                        transform.MoveTo(position);

                        BaseWindow window = new BaseWindow(document, wall, transform, normal, propertiesList, false);
                        WindowTag tag = new WindowTag();
                        tag.PropertyIndex = 0;
                        tag.FlagB = flagB;
                        tag.FlagA = flagA;
                        window.Tag = new ObjectTagList(tag);

                        wall.AddChildElement(window, false);

                        TextProperties textProperties = new TextProperties(typeof(BSillText), 0);
                        textProperties.ReadDefaults(new CyDialogDefaultsEventArgs(textProperties, false));
                        WindowRepresentationProperties representationProperties = window.WindowRepresentationProps;
                        if (representationProperties != null && representationProperties.ShowSillText)
                            new BSillText(document, window, null, textProperties);

                        if (representationProperties != null)
                            representationProperties.RepresentationType = OpeningRepresentationType.Detail;

                        document.Insert(window, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                        opening = window;
                    }
                }
                else
                {
                    BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseWindowConstruction), 0);
                    if (propertiesList == null)
                        return null;

                    WindowConstructionProperties constructionProperties = propertiesList.GetTypedObject(typeof(WindowConstructionProperties)) as WindowConstructionProperties;
                    SillProperties sillProperties = propertiesList.GetTypedObject(typeof(SillProperties)) as SillProperties;
                    if (constructionProperties == null || sillProperties == null)
                        return null;

                    int afmLength = 0;
                    new string(reader.ReadChars(15));
                    int windowType = reader.ReadInt32();
                    reader.BaseStream.Position += 4;
                    switch (windowType)
                    {
                        case 3:
                            {
                                constructionProperties.Height = Util.Round(0.01 * reader.ReadDouble(), 5);
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double archRiseTop = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double archRiseBottom = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 8;
                                reader.BaseStream.Position += 280;

                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, archRiseTop, archRiseBottom);
                                break;
                            }
                        case 5:
                            {
                                double firstHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double secondHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                constructionProperties.Height = Util.Max(firstHeight, secondHeight);
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double archRiseTop = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 88;
                                reader.BaseStream.Position += 200;

                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, archRiseTop, 0);
                                break;
                            }
                        case 6:
                            {
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 16;
                                double firstExtraHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 32;
                                int useFirstExtraHeight = reader.ReadInt32();
                                reader.BaseStream.Position += 28;
                                double height = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 16;
                                reader.BaseStream.Position += 8;
                                double secondExtraHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 24;
                                int useSecondExtraHeight = reader.ReadInt32();
                                reader.BaseStream.Position += 12;
                                reader.BaseStream.Position += 144;

                                constructionProperties.Height = height;
                                if (useFirstExtraHeight != 0)
                                    constructionProperties.Height += firstExtraHeight;
                                if (useSecondExtraHeight != 0)
                                    constructionProperties.Height += secondExtraHeight;
                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, 0, 0);
                                break;
                            }
                        case 10:
                            {
                                reader.BaseStream.Position += 4;
                                afmLength = reader.ReadInt32();

                                constructionProperties.Height = Util.Round(0.01 * reader.ReadDouble(), 5);
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 16;
                                reader.BaseStream.Position += 280;

                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, 0, 0);
                                break;
                            }
                    }
                    reader.BaseStream.Position += 8;

                    double parapetHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                    constructionProperties.ParapetHeight = AddFloorHeight(story, parapetHeight);
                    position.z += constructionProperties.ParapetHeight + 0.5 * constructionProperties.Height;

                    reader.BaseStream.Position += 80;

                    long sillFlag = reader.ReadInt32();
                    sillProperties.Inside.Type = (sillFlag == 0) ? SillType.None : SillType.Custom1;
                    sillProperties.Outside.Type = (sillFlag == 0) ? SillType.None : SillType.Custom1;

                    reader.BaseStream.Position += 12;

                    int rabbetType = reader.ReadInt32();
                    BaseOpeningProperties openingProperties = propertiesList.GetTypedObject(typeof(BaseOpeningProperties)) as BaseOpeningProperties;
                    if (openingProperties != null)
                    {
                        openingProperties.RabbetType = RabbetType.None;
                        if (rabbetType == 1)
                            openingProperties.RabbetType = RabbetType.Left;
                        else if (rabbetType == 2)
                            openingProperties.RabbetType = RabbetType.Right;
                    }
                    reader.BaseStream.Position += 12;
                    if (openingProperties != null)
                    {
                        openingProperties.RabbetDepth = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetLeft = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetRight = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetTop = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetBottom = Util.Round(0.01 * reader.ReadDouble(), 5);
                    }
                    else
                        reader.BaseStream.Position += 40;

                    reader.BaseStream.Position += 96;
                    reader.BaseStream.Position += 16;
                    reader.BaseStream.Position += 8;
                    switch (windowType)
                    {
                        case 3:
                        case 5:
                        case 6:
                            {
                                constructionProperties.Construction.Frame.Profile.Depth = Util.Round(0.01 * reader.ReadDouble(), 5);
                                constructionProperties.Construction.Frame.Profile.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                break;
                            }
                        default:
                            {
                                reader.BaseStream.Position += 16;
                                break;
                            }
                    }

                    double depthOffset = Util.Round(0.01 * reader.ReadDouble(), 5); // fDepthOffset
                    double overlap = Util.Round(0.01 * reader.ReadDouble(), 5); // fOverlap

                    foreach (Casement casement in constructionProperties.Construction.Casements)
                    {
                        if (windowType == 3)
                        {
                            casement.Profile.Depth = 0.04;
                            casement.Profile.Width = 0.06;
                            casement.DepthOffset = depthOffset;
                            casement.Overlap = overlap;
                        }
                        else if (windowType == 5 || windowType == 6)
                            casement.CreateFrame = false;
                    }

                    reader.BaseStream.Position += 8;
                    reader.BaseStream.Position += 8;
                    reader.BaseStream.Position += 112;

                    sillProperties.Inside.Angle = Math.PI / 2;
                    sillProperties.Inside.BottomUsesAngle = false;
                    sillProperties.Inside.ExtendDepth = 0.05;
                    sillProperties.Inside.ExtendLeft = 0;
                    sillProperties.Inside.ExtendRight = 0;
                    sillProperties.Inside.Thickness = 0.03;

                    sillProperties.Outside.Angle = Math.PI / 2;
                    sillProperties.Outside.BottomUsesAngle = false;
                    sillProperties.Outside.ExtendDepth = 0.05;
                    sillProperties.Outside.ExtendLeft = 0;
                    sillProperties.Outside.ExtendRight = 0;
                    sillProperties.Outside.Thickness = 0.03;

                    reader.BaseStream.Position += 40;

                    if (windowType == 10 && afmLength > 0)
                    {
                        reader.BaseStream.Position += 136;

                        IConstructionLoader loader = IOManager.FindLoaderByExtension(".x.afm") as IConstructionLoader;
                        if (loader != null)
                        {
                            string afmText = ReadString(reader, afmLength);
                            string[] afmLines = afmText.Split(new char[] { '#' });

                            string tempFile = Path.GetTempFileName();
                            File.WriteAllLines(tempFile, afmLines);

                            Construction construction = loader.Load(tempFile);
                            File.Delete(tempFile);
                            if (construction != null)
                                constructionProperties.Construction.CopyValuesFrom(construction);
                        }
                        else
                            context.AddWarningUnique(ResourceHelper.GetString("strWarningNoAfmImport"), true);
                    }

                    BaseWall wall = environment.GetObjectAtPos(ObjectSearchScope.StoryAndViews, story.CurrentFoil, typeof(BaseWall), new Vector2(position)) as BaseWall;
                    if (wall == null)
                        return null;

                    Vector3 normal = wall.WallSides[WallSideType.Side2].GetNormal();
                    Vector3 foot = wall.CenterLine.PerpendicularPoint(position);
                    position.x = foot.x;
                    position.y = foot.y;

                    Transform3D transform = new Transform3D();
                    transform.RotateZ(BaseOpening.GetNormalRotationZ(normal));
                    transform.MoveTo(position);

                    BaseWindowConstruction window = new BaseWindowConstruction(document, wall, transform, normal, propertiesList, false);
                    WindowTag tag = new WindowTag();
                    tag.PropertyIndex = 0;
                    window.Tag = new ObjectTagList(tag);
                    wall.AddChildElement(window, false);

                    TextProperties textProperties = new TextProperties(typeof(BSillText), 0);
                    textProperties.ReadDefaults(new CyDialogDefaultsEventArgs(textProperties, false));
                    WindowRepresentationProperties representationProperties = window.WindowRepresentationProps;
                    if (representationProperties != null && representationProperties.ShowSillText)
                        new BSillText(document, window, null, textProperties);

                    if (representationProperties != null)
                        representationProperties.RepresentationType = OpeningRepresentationType.Detail;

                    document.Insert(window, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                    opening = window;
                }
            }
            return opening;
        }
        void SetStairInput(BaseStairProperties @as, int by, Vector2 @do, Vector2 dx, Vector2 dy, double dz)
        {
            @as.InputPolygon = new Poly3();

            if (dy.OnLeftSide(@do, dx))
                @as.InputMode = eStairSide.Right;
            else
                @as.InputMode = eStairSide.Left;

            if (by == 0 || by == 1)
            {
                @as.StairType = (by == 0) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
            }
            else if (by == 2 || by == 3)
            {
                @as.StairType = (by == 2) ? eStairType.WithLanding : eStairType.MultipleLandings;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));
            }
            else if (by == 4 || by == 5)
            {
                @as.StairType = (by == 4) ? eStairType.WithLanding : eStairType.MultipleLandings;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));

                Vector2 id = @do + (dy - dx);
                @as.InputPolygon.Points.Add(new Vector3(id, dz));

                @as.MinDistanceToNextLanding = dx.GetDistanceTo(dy);
            }
            else if (by == 6 || by == 7)
            {
                @as.StairType = (by == 6) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));
            }
            else if (by == 8 || by == 9)
            {
                @as.StairType = (by == 8) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                Vector2 @if = @do + (dy - dx);
                double @in = (@do - @if).Angle;
                double @is = @if.GetDistanceTo(@do);
                double on = @if.GetDistanceTo(dy);
                double or = Util.Abs(Util.Cos(@in) * @is + Util.Sin(@in) * on);
                double ss = Util.Abs(Util.Cos(@in) * on + Util.Sin(@in) * @is);
                Arc2 st = new Arc2(@if, or, ss, @do, dy);
                Poly2 su = st.Discretize(false);
                foreach (Vector2 sv in su.Points)
                    @as.InputPolygon.Points.Add(new Vector3(sv, dz));
            }
            else if (by == 10 || by == 11)
            {
                @as.StairType = (by == 10) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));
                Vector2 sw = @do + (dy - dx);
                @as.InputPolygon.Points.Add(new Vector3(sw, dz));
            }
            else if (by == 14 || by == 15)
            {
                @as.StairType = (by == 14) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
            }

            @as.InputPolygon.Translate(Offset);
        }
        static List<int> ReadIntList(BinaryReader @as)
        {
            if (@as == null)
                return null;

            @as.ReadInt32();
            @as.ReadInt32();
            int by = @as.ReadInt32();
            long dy = (@as.BaseStream.Length - @as.BaseStream.Position) / sizeof(int);
            List<int> @do = new List<int>((int)Math.Max(0, Math.Min(by, dy)));
            for (int dx = 0; dx < by; dx++)
                @do.Add(@as.ReadInt32());

            return @do;
        }
        static void AddOpeningTags(BaseOpening @as, List<int> by)
        {
            if (@as == null || by == null || by.Count == 0)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(by.Count);
                @as.Tag = @do;
            }

            int dx = 1;
            int dy = 2;

            BaseOpeningObject dz = @as as BaseOpeningObject;
            if (dz != null)
            {
                PropertyTag id = new PropertyTag();
                id.PropertyIndex = 0;
                id.MaterialId = by[0];
                @do.Add(id);
                dy = 3;
            }

            BaseOpeningConstruction @if = @as as BaseOpeningConstruction;
            if (@if != null)
            {
                PropertyTag @in = new PropertyTag();
                @in.PropertyIndex = 0;
                @in.EdgeIndex = 0;
                @in.MaterialId = by[0];
                @do.Add(@in);
            }

            SillProperties @is = @as.Properties.GetTypedObject(typeof(SillProperties)) as SillProperties;
            if (@is != null && dx < by.Count)
            {
                PropertyTag on = new PropertyTag();
                on.PropertyIndex = @as.Properties.IndexOf(@is);
                on.EdgeIndex = 0;
                on.MaterialId = by[dx];
                @do.Add(on);
            }

            if (@is != null && dy < by.Count)
            {
                PropertyTag or = new PropertyTag();
                or.PropertyIndex = @as.Properties.IndexOf(@is);
                or.EdgeIndex = 1;
                or.MaterialId = by[dy];
                @do.Add(or);
            }
        }
        static BRoom FindRoom(BFoil @as, int by)
        {
            if (@as == null)
                return null;

            foreach (IBaseObject @do in @as.BaseObjectList)
            {
                BaseWall dx = @do as BaseWall;
                if (dx == null)
                    continue;

                ObjectTagList dy = dx.Tag as ObjectTagList;
                if (dy == null)
                    continue;

                foreach (TagBase dz in dy)
                {
                    RoomWallLink id = dz as RoomWallLink;
                    if (id != null && id.RoomId == by && id.IsLinkedTo(dx))
                    {
                        WallSegment @if = id.GetSegment(dx);
                        if (@if != null && @if.IsInside)
                        {
                            BRoom @in = @if.Reference as BRoom;
                            if (@in != null)
                                return @in;
                        }
                    }
                }
            }

            return null;
        }
        static double AddFloorHeight(BStory @as, double by)
        {
            if (@as == null || @as.Props == null)
                return by;

            return by + @as.Props.FloorHeightPreset;
        }
        void SetupConstruction(Construction @as, double by, double @do, double dx, double dy)
        {
            if (@as == null)
                return;

            @as.Clear(false);
            @as.Raster.FieldsX.Clear();
            @as.Raster.FieldsX.Add(1);
            @as.Raster.FieldsY.Clear();
            @as.Raster.FieldsY.Add(1);

            Casement dz;
            if (Util.NearZero(dx) && Util.NearZero(dy))
                dz = new CasementRectangle(@as);
            else
            {
                CasementArch id = new CasementArch(@as, ArchType.Regular);
                id.ArchRiseTop = dx;
                id.ArchRiseBottom = dy;
                dz = id;
            }
            dz.DepthOffset = -0.02;
            dz.Overlap = 0.01;
            @as.Casements.Add(dz);

            @as.Width = by;
            @as.Height = @do;
            @as.ValidateElementNames();
        }
        static void AddStairTags(BaseStair @as, List<int> by)
        {
            if (@as == null)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(5);
                @as.Tag = @do;
            }

            if (by.Count == 3)
            {
                PropertyTag dx = new PropertyTag();
                dx.PropertyIndex = 0;
                dx.EdgeIndex = 0;
                dx.MaterialId = by[0];
                @do.Add(dx);

                PropertyTag dy = new PropertyTag();
                dy.PropertyIndex = 0;
                dy.EdgeIndex = 1;
                dy.MaterialId = by[0];
                @do.Add(dy);

                PropertyTag dz = new PropertyTag();
                dz.PropertyIndex = 0;
                dz.EdgeIndex = 2;
                dz.MaterialId = by[2];
                @do.Add(dz);

                PropertyTag id = new PropertyTag();
                id.PropertyIndex = 0;
                id.EdgeIndex = 4;
                id.MaterialId = by[1];
                @do.Add(id);

                PropertyTag @if = new PropertyTag();
                @if.PropertyIndex = 0;
                @if.EdgeIndex = 5;
                @if.MaterialId = by[0];
                @do.Add(@if);
            }
            else if (by.Count == 4)
            {
                PropertyTag @in = new PropertyTag();
                @in.PropertyIndex = 0;
                @in.EdgeIndex = 0;
                @in.MaterialId = by[0];
                @do.Add(@in);

                PropertyTag @is = new PropertyTag();
                @is.PropertyIndex = 0;
                @is.EdgeIndex = 1;
                @is.MaterialId = by[2];
                @do.Add(@is);

                PropertyTag on = new PropertyTag();
                on.PropertyIndex = 0;
                on.EdgeIndex = 2;
                on.MaterialId = by[2];
                @do.Add(on);

                PropertyTag or = new PropertyTag();
                or.PropertyIndex = 0;
                or.EdgeIndex = 3;
                or.MaterialId = by[3];
                @do.Add(or);

                PropertyTag ss = new PropertyTag();
                ss.PropertyIndex = 0;
                ss.EdgeIndex = 6;
                ss.MaterialId = by[1];
                @do.Add(ss);
            }
        }
        static void ReadStairProperties(BaseStairProperties @as, int by, BinaryReader @do)
        {
            @do.ReadDouble(); @do.ReadDouble();
            double dx = @do.ReadDouble(); @do.ReadDouble(); @do.ReadDouble();
            double dy = @do.ReadDouble(); double dz = @do.ReadDouble(); double id = @do.ReadDouble();
            @do.ReadDouble();
            @do.ReadSingle(); @do.ReadSingle(); @do.ReadSingle(); @do.ReadSingle();
            @do.ReadInt32(); @do.ReadSingle(); @do.ReadSingle(); @do.ReadInt32();

            if (by == 0 || by == 1)
                @as.StairWidth = Util.Round(0.01f * dx);
            else
                @as.StairWidth = Util.Round(0.01f * dy);

            @as.LevelChangeable = false;
            @as.LevelStart = Util.Round(0.01f * dz);
            @as.LevelEnd = Util.Round(0.01f * id);

            SkipBytes(@do, 32);

            SkipDoubles(@do, 5);

            int @if = @do.ReadInt32();
            @do.ReadInt32(); @do.ReadInt32();
            if ((@if & 8) == 8)
                @as.ReplacementViewType = eReplacementViewType.Rectangular;
            else if ((@if & 16) == 16)
                @as.ReplacementViewType = eReplacementViewType.LeftDiagonal;
            else if ((@if & 32) == 32)
                @as.ReplacementViewType = eReplacementViewType.RightDiagonal;
            else
                @as.ReplacementViewType = eReplacementViewType.Crossing;

            @do.BaseStream.Position += 4;

            ReadStairPolygon(@do, by, @as);

            @as.HandrailLeft.CreateHandrail = (@do.ReadInt32() > 0);
            @do.BaseStream.Position += 0x114;
            @as.HandrailRight.CreateHandrail = (@do.ReadInt32() > 0);
            @do.BaseStream.Position += 0x114;
        }
        static void ReadStairPolygon(BinaryReader @as, int by, BaseStairProperties @do)
        {
            if (by == 14 || by == 15)
            {
                double dx = @do.InputPolygon.Points[0].x;
                double dy = @do.InputPolygon.Points[0].y;

                int dz = @as.ReadInt32();
                @do.InputPolygon.Points.Clear();

                int id;
                for (id = 0; id < dz && id < 30; id++)
                    @do.InputPolygon.Points.Add(new Vector3());

                int @if;
                for (@if = 0; @if < 30; @if++)
                {
                    if (@if < dz)
                        @do.InputPolygon.Points[@if].x = dx + Util.Round(0.01f * @as.ReadSingle());
                    else
                        SkipFloats(@as, 1);
                }
                int @in;
                for (@in = 0; @in < 30; @in++)
                {
                    if (@in < dz)
                        @do.InputPolygon.Points[@in].y = dy + Util.Round(0.01f * @as.ReadSingle());
                    else
                        SkipFloats(@as, 1);
                }
                SkipBytes(@as, 24);

                int @is = @as.ReadInt32();
                if (@is == 0)
                    @do.InputMode = eStairSide.Left;
                else if (@is == 1)
                    @do.InputMode = eStairSide.Straight;
                else if (@is == 2)
                    @do.InputMode = eStairSide.Right;

                SkipBytes(@as, 128);
            }
            else
                SkipDoubles(@as, 50);
        }
        static RoofData ReadRoofData(BinaryReader @as)
        {
            RoofData by = new RoofData();

            @as.ReadChars(12);

            ReadRoofBaseData(@as, by);

            @as.ReadInt32();
            @as.BaseStream.Position += 400;
            @as.BaseStream.Position += 4;
            int @do = @as.ReadInt32();
            @as.BaseStream.Position += 84;
            for (int dx = 0; dx < @do; dx++)
                ReadRoofEdge(@as, by, dx);

            by.Finish();
            return by;
        }
        static void ReadRoofBaseData(BinaryReader @as, RoofData by)
        {
            @as.ReadInt32();
            @as.BaseStream.Position += 4;
            @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble();
            double @do = @as.ReadDouble();
            double dx = @as.ReadDouble();
            @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble();
            @as.ReadDouble();
            SkipDoubles(@as, 7);
            @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble();
            @as.ReadDouble();
            SkipBytes(@as, 464);

            by.Overhang = Util.Round(0.01 * dx);
            by.Height = Util.Round(0.01 * @do);
        }
        static void AddRoofTags(BaseRoof @as, List<int> by)
        {
            if (@as == null || by == null || by.Count == 0)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(8);
                @as.Tag = @do;
            }

            if (by.Count > 3)
            {
                PropertyTag dx = new PropertyTag();
                dx.PropertyIndex = 0;
                dx.EdgeIndex = 0;
                dx.MaterialId = by[3];
                @do.Add(dx);
            }

            PropertyTag dy = new PropertyTag();
            dy.PropertyIndex = 0;
            dy.EdgeIndex = 1;
            dy.MaterialId = by[0];
            @do.Add(dy);

            if (by.Count > 3)
            {
                PropertyTag dz = new PropertyTag();
                dz.PropertyIndex = 0;
                dz.EdgeIndex = 4;
                dz.MaterialId = by[3];
                @do.Add(dz);
            }

            if (by.Count > 2)
            {
                PropertyTag id = new PropertyTag();
                id.PropertyIndex = 0;
                id.EdgeIndex = 5;
                id.MaterialId = by[2];
                @do.Add(id);
            }

            if (by.Count > 3)
            {
                PropertyTag @if = new PropertyTag();
                @if.PropertyIndex = 0;
                @if.EdgeIndex = 7;
                @if.MaterialId = by[3];
                @do.Add(@if);
            }

            if (by.Count > 3)
            {
                PropertyTag @in = new PropertyTag();
                @in.PropertyIndex = 0;
                @in.EdgeIndex = 8;
                @in.MaterialId = by[3];
                @do.Add(@in);
            }

            PropertyTag @is = new PropertyTag();
            @is.PropertyIndex = 0;
            @is.EdgeIndex = 9;
            @is.MaterialId = by[0];
            @do.Add(@is);

            PropertyTag on = new PropertyTag();
            on.PropertyIndex = 0;
            on.EdgeIndex = 11;
            on.MaterialId = by[0];
            @do.Add(on);
        }
        static void AddDormerTags(BaseDormer @as, List<int> by)
        {
            if (@as == null || by == null || by.Count == 0)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(3);
                @as.Tag = @do;
            }

            PropertyTag dx = new PropertyTag();
            dx.PropertyIndex = 0;
            dx.EdgeIndex = 1;
            dx.MaterialId = by[0];
            @do.Add(dx);

            PropertyTag dy = new PropertyTag();
            dy.PropertyIndex = 0;
            dy.EdgeIndex = 9;
            dy.MaterialId = by[0];
            @do.Add(dy);

            PropertyTag dz = new PropertyTag();
            dz.PropertyIndex = 0;
            dz.EdgeIndex = 11;
            dz.MaterialId = by[0];
            @do.Add(dz);
        }
    }
}
