/*
 * Assembles a complete file image from three pre-built byte sections: preview, document and data.
 * The preview stays uncompressed at the front. The document and data sections are joined and
 * compressed together unless the method is None. An MD5 hash of everything before it is added as a
 * 16-byte trailer. CreateTordaraDocumentInfo only gathers its arguments into a
 * TordaraDocumentInfo.
 */
namespace VelroRa.HelperCode
{
    using VelroRa.HelperCode.FileComponents;
    using System;
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Security.Cryptography;

    public class TordaraWrite
    {
        public TordaraDocumentInfo CreateTordaraDocumentInfo(string grower, string farm, string field, string comments, string pedigree, LayerCombinations layerCombination, TordaraGeoreferenceInfo georeferenceInfo, List<TordaraLayerInfo> layerInfos, TordaraCompressionMethods compressionMethod)
        {
            TordaraDocumentInfo info = new TordaraDocumentInfo
            {
                Grower = grower,
                Farm = farm,
                Field = field,
                Comments = comments,
                Pedigree = pedigree,
                LayerCombination = layerCombination,
                GeoreferenceInfo = georeferenceInfo,
                DataLayers = layerInfos,
                CompressionMethod = compressionMethod
            };

            return info;
        }

        /// <summary>
        /// Nothing here checks that compressionMethod matches the value already written into the
        /// preview section's header.
        /// </summary>
        public static byte[] CreateTordaraByteArray(byte[] bytePreviewSection, byte[] byteDocumentSection, byte[] byteDataSection, TordaraCompressionMethods compressionMethod = TordaraCompressionMethods.GZipStream)
        {
            byte[] finalArray; 

            if (compressionMethod == TordaraCompressionMethods.None)
            {
                finalArray = new byte[bytePreviewSection.Length + byteDocumentSection.Length + byteDataSection.Length];
                Buffer.BlockCopy(bytePreviewSection, 0, finalArray, 0, bytePreviewSection.Length);
                Buffer.BlockCopy(byteDocumentSection, 0, finalArray, bytePreviewSection.Length, byteDocumentSection.Length);
                Buffer.BlockCopy(byteDataSection, 0, finalArray, bytePreviewSection.Length + byteDocumentSection.Length, byteDataSection.Length);
            }
            else
            {
                // The document and data sections are joined before compression, so they form one
                // compressed block after the preview.
                byte[] documentDataArray = new byte[byteDocumentSection.Length + byteDataSection.Length];
                Buffer.BlockCopy(byteDocumentSection, 0, documentDataArray, 0, byteDocumentSection.Length);
                Buffer.BlockCopy(byteDataSection, 0, documentDataArray, byteDocumentSection.Length, byteDataSection.Length);

                // The compressed result replaces the joined array, and its length decides where
                // the hash goes.
                documentDataArray = TordaraCompressionHelpers.CompressByteArray(documentDataArray, compressionMethod);

                finalArray = new byte[bytePreviewSection.Length + documentDataArray.Length];
                Buffer.BlockCopy(bytePreviewSection, 0, finalArray, 0, bytePreviewSection.Length);
                Buffer.BlockCopy(documentDataArray, 0, finalArray, bytePreviewSection.Length, documentDataArray.Length);
            }

            // Add the MD5 key.
            MD5 md5 = new MD5CryptoServiceProvider();
            // The hash covers the preview and the stored body. For example, a 1000-byte preview
            // and a 5000-byte compressed body give 6016 bytes with the 16-byte MD5 at the end.
            byte[] md5Key = md5.ComputeHash(finalArray);

            byte[] finalArrayWithMD5Key = new byte[finalArray.Length + 16];
            Buffer.BlockCopy(finalArray, 0, finalArrayWithMD5Key, 0, finalArray.Length);
            Buffer.BlockCopy(md5Key, 0, finalArrayWithMD5Key, finalArray.Length, 16);

            return finalArrayWithMD5Key;
        }
    }
}
