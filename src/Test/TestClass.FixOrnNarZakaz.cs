/*
 * Backfills MD5 hashes for stored order files, links wells and clusters to orders, then merges
 * orders whose files have identical hashes. The steps share one database context and must run in
 * this order. The final filters only see hashes written by the first step. Well matching reads
 * each order's uidSmbCluster before the cluster step clears it. Once cleared, that cluster
 * survives only as a TblNarZakaz2Object row, which the deduplication step joins on.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using LinqToDB;
using Qualara.Db;
using Qualara.Db.Integration.Smb;
using qualara.Helpers;

namespace dornenix.Test
{
    internal static partial class TestClass
    {
        static void FixOrnNarZakaz()
        {
            using var db = QualaraDataHelper.CreateWellsiteContext();
            // Scales the context's existing timeout, so a 30-second timeout becomes 3000.
            db.CommandTimeout *= 100;

            // Only ids are fetched here, and each file's bytes are loaded inside the loop, so only
            // one file is held in memory at a time.
            var nzs = db.GetTable<TblNarZakaz>()
                .Where(f => f.fileBytes != null && f.hashValue == null)
                .Select(f => f.dbid)
                .ToArray();

            // One MD5 instance is created once and reused for every file.
            using (var md5Hash = MD5.Create())
                foreach (var nzId in nzs)
                {
                    var fileBytes = db.GetTable<TblNarZakaz>()
                        .Where(f => f.dbid == nzId)
                        .Select(f => f.fileBytes)
                        .FirstOrDefault();

                    // Skips rows whose bytes have become null since the id list was read.
                    if (fileBytes != null)
                    {
                        var hash = QualaraDataHelper.ComputeHashAsString(md5Hash, fileBytes);
                        db.GetTable<TblNarZakaz>()
                            .Where(f => f.dbid == nzId)
                            .Set(f => f.hashValue, hash)
                            .Update();
                    }
                }
                    

            // привязываем скважины к плановым рейсам
            var s2 = db.GetTable<TblNarZakaz>()
                .Join(db.GetTable<TblNarZakazWell>(), nz => nz.dbid, nzw => nzw.uidNarZakaz, (nz, nzw) => new { nz, nzw })
                .Where(f => f.nz.uidSmbCluster != null)
                .Select(f => new { f.nz.dbid, uidSmbCluster = f.nz.uidSmbCluster.Value, nzWellId = f.nzw.dbid, f.nzw.sheetName })
                .ToLookup(f => f.uidSmbCluster);

            // Only wells with no order-well link yet are candidates, so wells linked earlier keep
            // their link.
            var clusterNzLookup = db.GetTable<TblSmbWell>()
                .Where(f => f.uidSmbCompany == company.PeldaniaОренбург && f.uidNarZakazWell == null)
                .Select(f => new { clusterDbid = f.uidSmbCluster, wellDbidId = f.uidSmbWell, clusterName = f.clusterName, wellName = f.wellName })
                .ToArray();

            foreach (var smbWell in clusterNzLookup)
            {
                // A cluster with no orders gives an empty lookup group, so v2 is null and the well
                // is left unlinked. A prefix also counts as a match: well name "12" matches sheet
                // "12-bis" even when the percent score is 0.9 or lower.
                var v2 = s2[smbWell.clusterDbid].ToArray()
                    .FirstOrDefault(f => QualaraDataHelper.ComputeMatchPercent(f.sheetName, smbWell.wellName, false) > 0.9
                        || f.sheetName.StartsWith(smbWell.wellName));

                if (v2 != null)
                    db.GetTable<TblSmbWell>()
                        .Where(f => f.uidSmbWell == smbWell.wellDbidId)
                        .Set(f => f.uidNarZakazWell, v2.nzWellId)
                        .Update();
            }

            // привязываем кусты к заказ-нарядам
            var cl = db.GetTable<TblNarZakaz>()
                .Where(f => f.hashValue != null && f.uidSmbCluster != null)
                .Select(f => new { dbid = f.dbid, clusterDbid = f.uidSmbCluster.Value })
                .ToArray();

            foreach (var c in cl)
            {
                // The link insert and the clearing of uidSmbCluster commit together. If only the
                // insert landed, a rerun would still see the cluster and insert a second link.
                db.BeginTransaction();

                db.GetTable<TblNarZakaz2Object>()
                    .Insert(() => new TblNarZakaz2Object()
                    {
                        dbid = Guid.NewGuid(),
                        uidNarZakaz = c.dbid,
                        uidObject = c.clusterDbid
                    });

                db.GetTable<TblNarZakaz>()
                    .Where(f => f.dbid == c.dbid)
                    .Set(f => f.uidSmbCluster, (Guid?)null)
                    .Update();

                db.CommitTransaction();
            }

            // дедупликация ЗН
            var nz2Object = db.GetTable<TblNarZakaz>()
                .Join(db.GetTable<TblNarZakaz2Object>(), nz => nz.dbid, nz2O => nz2O.uidNarZakaz, (nz, nz2O) => new { dbid = nz.dbid, hashValue = nz.hashValue, uidObject = nz2O.uidObject })
                .Where(f => f.hashValue != null)
                .ToLookup(f => f.hashValue, f => new { f.dbid, f.uidObject });

            // Orders with identical file hashes form one group; the first entry is kept and the
            // rest are repointed to it and deleted. Orders without a hash are left alone.
            foreach (var firstNZ in nz2Object)
            {
                // No ordering is applied, so the kept order is whichever row the query returned
                // first.
                var delNZs = firstNZ.ToArray();
                var savedNZ = delNZs[0];

                // An order with several link rows appears more than once, so entries equal to the
                // kept order are skipped; all links of a deleted order move to the kept one.
                foreach (var delNz in delNZs.Skip(1).Where(f => f.dbid != savedNZ.dbid))
                {
                    // Repointing the links and deleting the duplicate commit together, so no link
                    // is left pointing at a deleted order.
                    db.BeginTransaction();

                    db
                        .GetTable<TblNarZakaz2Object>()
                        .Where(f => f.uidNarZakaz == delNz.dbid)
                        .Set(f => f.uidNarZakaz, savedNZ.dbid)
                        .Update();

                    NzHelper.DeleteNarZakaz(db, new[] { delNz.dbid });

                    db.CommitTransaction();
                }
            }
        }
    }
}
