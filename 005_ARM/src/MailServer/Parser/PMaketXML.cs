/*
 * Exports meter readings for one task and date as an XML package. DoDeParsing reads feeder
 * readings and quadrant settings through ARM.Program.dbManager, then merges each row's integrity
 * result into one result. If the task accepts only full data and that result is incomplete, it
 * deletes the output file and stops. Otherwise it writes an XML file with Counter elements holding
 * Scale readings, formatted with the masks the task-record constructor copies into the base
 * fields, and then requests archiving. Receiving (DoParsing) and AddToDataBase only log that XML
 * is not implemented.
 */
using System;
using System.Collections.Generic;
using ARM;
using Common;
using System.IO;
using System.Xml;
using System.Linq;

namespace MailServer.Parser
{
    class PMaketXML : IPMaket
    {
        public PMaketXML()
        {
        }

        /// <summary>
        /// Copies the task's formatting settings into the inherited fields; DoDeParsing reads
        /// ZeroMask, NumberMask and DecSeparator from them to format every Value attribute.
        /// </summary>
        public PMaketXML(MailTaskRecord inTaskRecord)
        {
            HeaderDateMask = inTaskRecord.DateMask;
            NumberMask = inTaskRecord.NumberMask;
            DecSeparator = inTaskRecord.DecimalSeparator;
            ZeroMask = inTaskRecord.ZeroValue;
            NullMask = inTaskRecord.NullValue;
            NeedCRAfterData = inTaskRecord.FinalCR;
            NeedLastDot = inTaskRecord.FinalColon;
        }       
        #region  Приём
        /// <summary>
        /// Logs the not-implemented message and returns null, so no maket is produced for incoming
        /// XML.
        /// </summary>
        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            WWErrors.ToConsole(1, inTransport, "Прием макетов типа 'XML' не реализован");
            WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessNotImplem, "XML");
            return null;
        }
        #endregion

        #region  Передача
        public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date, StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            SMaketProcessingResult prr = new SMaketProcessingResult(0);
            int procSZn = 0; int procPZn = 0;
            List<fiders_AUTOREAD_info> listFiderInfo;
            Dictionary<int, SQuadrant> fSQ;
            // запись XML файла
            try
            {
                // получаем показания по счетчикам
                listFiderInfo = ARM.Program.dbManager.GetFiderDataAUTOREAD(date, Task, false);
                // Quadrant settings are keyed by the row's idFid; rows without an entry fall back
                // later in the loop.
                fSQ = ARM.Program.dbManager.GetFiderSQuadrantByTaskId(Task.TaskId, date); 
            }
            catch (Exception ex1)
            {
                WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.errProcessGetData);
                prr.ReturnCode = eMaketReturnCode.DataError;
                WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.errProcessCreateMaket + " " + ex1);
                // A lost database connection is rethrown so the caller sees it; any other failure
                // is reported only as a DataError result.
                if (ex1.Source == @"DB_CONN_LOST")
                {
                    throw ex1;
                }
                return prr;
            }
            // A null list means no data at all and is reported as DataError without creating any
            // file.
            if (listFiderInfo == null)
            {
                WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.logNoData);
                prr.ReturnCode = eMaketReturnCode.DataError;
                return prr;
            }
            // контроль целостности построчного результата
            SMaketProcessingResult[] prr2 = new SMaketProcessingResult[listFiderInfo.Count];
            int j2 = 0;
            foreach (fiders_AUTOREAD_info ffinfo in listFiderInfo)
            {
                prr2[j2++] = ffinfo.DataIntegrity;
            }
            // The consolidated result replaces the initial prr, so its return code is what the
            // method finally returns.
            prr = ARM.Program.dbManager.MPRConsolidation(prr2);
            if (Task.SendFullDataOnly)
            {
                // With SendFullDataOnly set, any of these three codes aborts the export: the
                // output stream is closed and its file deleted, so nothing partial is left on
                // disk.
                if ((prr.ReturnCode == eMaketReturnCode.DataError) || (prr.ReturnCode == eMaketReturnCode.DataAbsent) || (prr.ReturnCode == eMaketReturnCode.DataNotFull))
                {
                    WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.errProcessNotFullData);
                    if (newFile != null)
                    {
                        string s = ((FileStream)newFile.BaseStream).Name;
                        newFile.Close();
                        if (File.Exists(s))
                        {
                            File.Delete(s);
                        }
                    }
                    return prr;
                }
            }
            try
            {
                // The XML goes to a separate file named after the stream's file with ".xml"
                // appended, e.g. "out.dat" becomes "out.dat.xml"; the ref parameter tells the
                // caller that path.
                SpecialFileName = ((FileStream)newFile.BaseStream).Name + ".xml";
                // A null encoding makes XmlTextWriter write UTF-8 and leave the encoding attribute
                // out of the XML declaration.
                XmlTextWriter writer = new XmlTextWriter(SpecialFileName, null);
                writer.Formatting = Formatting.Indented;

                // создание заголовка
                writer.WriteStartDocument();
                // записываем корневой элемент
                writer.WriteStartElement("Package");
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString("xsi", "noNamespaceSchemaLocation", null, "xmldata.xsd");
                // The package date is written in ISO form, e.g. 2024-03-05 for the fifth of March.
                writer.WriteAttributeString("Date", date.ToString(@"yyyy-MM-dd"));
              
                // тело макета
                string ssn = ""; bool isFirst = false;
                string x1 = ""; string bd;
                foreach (var ffinfo in listFiderInfo)
                {
                    var ff1 = ffinfo;
                    // Rows whose integrity is DataAbsent write nothing at all, not even an empty
                    // scale.
                    if (ff1.DataIntegrity.ReturnCode == eMaketReturnCode.DataAbsent)
                        continue;
                    // Grouping depends on rows of one feeder being adjacent; each change of
                    // idFider closes the previous Counter and opens a new one, so a feeder that
                    // appears again later gets a second Counter.
                    if (ssn != ff1.idFider)
                    {
                        if (ssn != "")
                        {
                            writer.WriteEndElement();
                        }
                        writer.WriteStartElement("Counter");
                        // With FinalColon set, the billing serial number is used unless it is
                        // empty, in which case the plain serial number is used; without FinalColon
                        // the plain serial number is always used.
                        writer.WriteAttributeString("Number", Task.FinalColon ? string.Empty == ff1.SerialBilNumber ? ff1.SerialNumber 
                            : ff1.SerialBilNumber : ff1.SerialNumber);
                        ssn = ff1.idFider;
                        isFirst = true;
                    }
                    SQuadrant q = fSQ.ContainsKey(ff1.idFid) ? fSQ[ff1.idFid] : new SQuadrant();
                    // A quadrant entry whose four components are all zero counts as unset, and the
                    // task's QuadrantMask is used instead.
                    SQuadrant q2 = (new[] { q.ROne, q.RTwo, q.RThree, q.RFour }.Any(qq => qq != 0)) ? q : Task.QuadrantMask;
                    int quadrNum = ff1.dr;
                    // quadrNum starts as the row's dr and may be rewritten by UnMaskQuadrant; the
                    // negative check only runs when that call returns true.
                    if (ARM.Program.dbManager.UnMaskQuadrant(q2, Task.SourceType, ref quadrNum) && (quadrNum < 0))
                    {
                        // не установлено направление при запрещенном показании
                        writer.WriteStartElement("Scale");
                        writer.WriteAttributeString("IsActive", "false");
                        // The low bit of quadrNum gives the direction and RevertDr flips it; two's
                        // complement keeps the parity of negatives, e.g. -3 gives bit 1, so "true"
                        // (or "false" when reverted), and Quadrant is written as 3.
                        bd = Task.RevertDr ? (quadrNum & 1) != 0 ? "false" : "true" : (quadrNum & 1) != 0 ? "true" : "false";
                        writer.WriteAttributeString("IsBackward", bd);
                        writer.WriteAttributeString("Quadrant", Math.Abs(quadrNum).ToString());
                        // Zero values use ZeroMask and others NumberMask, and every '.' is
                        // replaced by the task's decimal separator.
                        writer.WriteAttributeString("Value", ff1.Zn1.ToStringOur(ff1.Zn1 == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                        writer.WriteEndElement();
                    }
                    else
                    {
                        // dr 1 or 2 marks an active reading and 3 or higher a reactive one; odd dr
                        // means backward, e.g. dr 2 gives IsActive true and IsBackward false
                        // unless RevertDr is set.
                        x1 = ff1.dr < 3 ? "true" : "false";
                        if (Task.RevertDr)
                        {
                            bd = (ff1.dr & 1) != 0 ? "false" : "true";
                        }
                        else
                        {
                            bd = (ff1.dr & 1) != 0 ? "true" : "false";
                        }
                        // Negative zone values are left out; zones Zn2, Zn3 and Zn4 are written as
                        // ZoneType 1, 2 and 3, followed by Zn1 with no ZoneType.
                        if (ff1.Zn2 >= 0)
                        {
                            writer.WriteStartElement("Scale");
                            writer.WriteAttributeString("IsActive", x1);
                            writer.WriteAttributeString("IsBackward", bd);
                            writer.WriteAttributeString("ZoneType", "1");
                            writer.WriteAttributeString("Value", ff1.Zn2.ToStringOur(ff1.Zn2 == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                            writer.WriteEndElement();
                            procSZn++;
                        }
                        if (ff1.Zn3 >= 0)
                        {
                            writer.WriteStartElement("Scale");
                            writer.WriteAttributeString("IsActive", x1);
                            writer.WriteAttributeString("IsBackward", bd);
                            writer.WriteAttributeString("ZoneType", "2");
                            writer.WriteAttributeString("Value", ff1.Zn3.ToStringOur(ff1.Zn3 == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                            writer.WriteEndElement();
                            procSZn++;
                        }
                        if (ff1.Zn4 >= 0)
                        {
                            writer.WriteStartElement("Scale");
                            writer.WriteAttributeString("IsActive", x1);
                            writer.WriteAttributeString("IsBackward", bd);
                            writer.WriteAttributeString("ZoneType", "3");
                            writer.WriteAttributeString("Value", ff1.Zn4.ToStringOur(ff1.Zn4 == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                            writer.WriteEndElement();
                            procSZn++;
                        }
                        if (ff1.Zn1 >= 0)
                        {
                            writer.WriteStartElement("Scale");
                            writer.WriteAttributeString("IsActive", x1);
                            writer.WriteAttributeString("IsBackward", bd);
                            writer.WriteAttributeString("Value", ff1.Zn1.ToStringOur(ff1.Zn1 == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                            writer.WriteEndElement();
                            procSZn++;
                        }
                        procPZn = procPZn + 4;
                    }
                }
                // Closes the last Counter, which the loop leaves open, only if one was ever
                // opened.
                if (isFirst)
                {
                    writer.WriteEndElement();
                }
                // Closes the Package root; the writer must be flushed and closed before the file
                // is complete.
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // запись созданного файла
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex2)
            {
                // The original exception is logged and replaced by a plain Exception, so the
                // caller learns only that writing failed.
                WWErrors.ToConsole(1, Task.TransportId, @"Exception during processing. {0}", ex2.Message);
                throw new Exception();
            }
            // Archiving is requested only after the XML file was written, and the consolidated
            // return code is kept.
            prr.DataArchiveRequest = ARM.Program.dbManager.setArchivDataAutoreadRequest(listFiderInfo, Task);
            return prr;
        }
        #endregion

        public override SMaketProcessingResult AddToDataBase(int inTaskID, IPMaket.SMaketItem myIMaket)
        {
            // Logs not-implemented under the transport looked up from the task id, and returns a
            // new result built with 0.
            WWErrors.ToConsole(1,ARM.Program.dbManager.GetTransportByTaskId(inTaskID), ARM.Properties.CommonResource.errProcessNotImplem, "XML");
            return new SMaketProcessingResult(0);
        }
    }
}
