/*
 * Recomputes derived averages in the totals row of five grids (browseR, browseF, browseSF,
 * browseV, browseM) each time their selection changes, and sets up the classification tabs when
 * the form loads. Each selection handler works only on its own grid and its own header fields. It
 * reads a summed amount from column 2, a count from column 4 and a value from the grid's custom
 * data. From these it writes three averages into columns 6, 9 and 10, then repaints. The load
 * handler passes two delegates to SGBDM.Action: the first validates and reads classification
 * parameters into two captured locals, and the second uses them either to warn and close the form
 * or to rename and remove tab pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Browse;
using LienSGBDM;
using DesignProgress;
using LoadResources;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using System.Collections;

namespace Ventes.Statistiques
{
    public partial class AnalyseRFS : AvForm.VForm
    {
        /// <summary>
        /// Derives browseR's footer averages from totals already stored in its totals row. Column 7
        /// is filled before columns 9 and 10 because both divide by it, so reordering these steps
        /// would divide by a stale value.
        /// </summary>
        private void browseR_SelectedIndexChanged(object sender, EventArgs e)
        {


            // With no rows nothing is recomputed, so whatever averages were displayed before stay
            // on screen.
            if (browseR.Items.Count > 0)
            {
                // Column 6 gets a fresh two-element array: element 0 starts at 0m and is
                // overwritten just below, and element 1 is copied from element 1 of column 2.
                // Column 2's Donnees must be an object[] of at least two elements, or the cast or
                // the index throws.
                this.browseR.donneeTotal.data[this.bHeaderR6.Index].donnee = new object[] { 0m, ((object[])this.browseR.donneeTotal.data[this.bHeaderR2.Index].Donnees)[1] };
                // Column 10 is prepared the same way, so the later write to its element 0 lands in
                // an array rather than in whatever the cell held before.
                this.browseR.donneeTotal.data[this.bHeaderR10.Index].donnee = new object[] { 0m, ((object[])this.browseR.donneeTotal.data[this.bHeaderR2.Index].Donnees)[1] };

                // Average per count is column 2 element 0 divided by column 4, for example 1500
                // over 12 gives 125. A zero count stores 0m instead of raising a
                // DivideByZeroException.
                if (this.browseR.donneeTotal.data[this.bHeaderR4.Index].Int64 != 0)
                {
                    //Moyenne Montant / nb de bons
                    ((object[])this.browseR.donneeTotal.data[this.bHeaderR6.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseR.donneeTotal.data[this.bHeaderR2.Index].Donnees)[0]) /
                         this.browseR.donneeTotal.data[this.bHeaderR4.Index].Int64;
                }
                else
                {
                    ((object[])this.browseR.donneeTotal.data[this.bHeaderR6.Index].Donnees)[0] = 0m;
                }

                //the clients number
                if (((System.Collections.ArrayList)(browseR.Items)).Count > 0)
                {
                    // Column 7 takes the grid's custom data at row 0, column 0. The steps below
                    // read it back through Int64, so the value must be a whole number.
                    this.browseR.donneeTotal.data[this.bHeaderR7.Index].donnee = this.browseR.GetCustomData(0, 0);
                }
                else
                {
                    this.browseR.donneeTotal.data[this.bHeaderR7.Index].donnee = 0;
                }
                //moyenne BonLg/Client
                if (this.browseR.donneeTotal.data[this.bHeaderR7.Index].Int64 != 0)
                {
                    // Column 4 is cast to decimal before dividing so the ratio keeps its fraction:
                    // a count of 12 over 5 in column 7 gives 2.4, not the integer 2.
                    this.browseR.donneeTotal.data[this.bHeaderR9.Index].donnee =
                        (decimal)this.browseR.donneeTotal.data[this.bHeaderR4.Index].Int64 / this.browseR.donneeTotal.data[this.bHeaderR7.Index].Int64;
                }
                else
                {
                    // Zero in column 7 stores 0m rather than dividing.
                    this.browseR.donneeTotal.data[this.bHeaderR9.Index].donnee = 0m;
                }

                // Column 2 element 0 divided by column 7 goes into element 0 of column 10's array:
                // 1500 over 5 gives 300, and zero in column 7 gives 0m.
                if (this.browseR.donneeTotal.data[this.bHeaderR7.Index].Int64 != 0)
                {
                    //Moyenne PV/Clt
                    ((object[])this.browseR.donneeTotal.data[this.bHeaderR10.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseR.donneeTotal.data[this.bHeaderR2.Index].Donnees)[0]) /
                         this.browseR.donneeTotal.data[this.bHeaderR7.Index].Int64;

                }
                else
                {
                    ((object[])this.browseR.donneeTotal.data[this.bHeaderR10.Index].Donnees)[0] = 0m;
                }

                // Forces a repaint so the new footer values show at once instead of at the next
                // redraw.
                this.browseR.Invalidate();

            }
        }

        /// <summary>
        /// Same steps and ordering as browseR's handler, applied to browseF and its F headers.
        /// </summary>
        private void browseF_SelectedIndexChanged(object sender, EventArgs e)
        {


            if (browseF.Items.Count > 0)
            {
                // Column 2 of browseF's totals must hold an object[] with at least two elements,
                // since element 1 is copied into the new arrays for columns 6 and 10.
                this.browseF.donneeTotal.data[this.bHeaderF6.Index].donnee = new object[] { 0m, ((object[])this.browseF.donneeTotal.data[this.bHeaderF2.Index].Donnees)[1] };
                this.browseF.donneeTotal.data[this.bHeaderF10.Index].donnee = new object[] { 0m, ((object[])this.browseF.donneeTotal.data[this.bHeaderF2.Index].Donnees)[1] };

                // Column 4 is the divisor of the first average, and a zero count stores 0m.
                if (this.browseF.donneeTotal.data[this.bHeaderF4.Index].Int64 != 0)
                {
                    //Moyenne Montant / nb de bons
                    ((object[])this.browseF.donneeTotal.data[this.bHeaderF6.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseF.donneeTotal.data[this.bHeaderF2.Index].Donnees)[0]) /
                         this.browseF.donneeTotal.data[this.bHeaderF4.Index].Int64;
                }
                else
                {
                    ((object[])this.browseF.donneeTotal.data[this.bHeaderF6.Index].Donnees)[0] = 0m;
                }

                //the clients number
                if (((System.Collections.ArrayList)(browseF.Items)).Count > 0)
                {
                    // Fills column 7 from the custom data before columns 9 and 10 divide by it.
                    this.browseF.donneeTotal.data[this.bHeaderF7.Index].donnee = this.browseF.GetCustomData(0, 0);
                }
                else
                {
                    this.browseF.donneeTotal.data[this.bHeaderF7.Index].donnee = 0;
                }
                //moyenne BonLg/Client
                if (this.browseF.donneeTotal.data[this.bHeaderF7.Index].Int64 != 0)
                {
                    // Decimal division keeps the fraction of the column 4 over column 7 ratio.
                    this.browseF.donneeTotal.data[this.bHeaderF9.Index].donnee =
                        (decimal)this.browseF.donneeTotal.data[this.bHeaderF4.Index].Int64 / this.browseF.donneeTotal.data[this.bHeaderF7.Index].Int64;
                }
                else
                {
                    this.browseF.donneeTotal.data[this.bHeaderF9.Index].donnee = 0m;
                }

                if (this.browseF.donneeTotal.data[this.bHeaderF7.Index].Int64 != 0)
                {
                    //Moyenne PV/Clt
                    ((object[])this.browseF.donneeTotal.data[this.bHeaderF10.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseF.donneeTotal.data[this.bHeaderF2.Index].Donnees)[0]) /
                         this.browseF.donneeTotal.data[this.bHeaderF7.Index].Int64;

                }
                else
                {
                    ((object[])this.browseF.donneeTotal.data[this.bHeaderF10.Index].Donnees)[0] = 0m;
                }

                // Repaints browseF so its recomputed footer becomes visible.
                this.browseF.Invalidate();

            }
        }

        /// <summary>
        /// Same steps and ordering as browseR's handler, applied to browseSF and its SF headers.
        /// </summary>
        private void browseSF_SelectedIndexChanged(object sender, EventArgs e)
        {


            if (browseSF.Items.Count > 0)
            {
                // Column 2's object[] supplies element 1 of the fresh arrays for columns 6 and 10,
                // and element 0 of each is filled below.
                this.browseSF.donneeTotal.data[this.bHeaderSF6.Index].donnee = new object[] { 0m, ((object[])this.browseSF.donneeTotal.data[this.bHeaderSF2.Index].Donnees)[1] };
                this.browseSF.donneeTotal.data[this.bHeaderSF10.Index].donnee = new object[] { 0m, ((object[])this.browseSF.donneeTotal.data[this.bHeaderSF2.Index].Donnees)[1] };

                if (this.browseSF.donneeTotal.data[this.bHeaderSF4.Index].Int64 != 0)
                {
                    //Moyenne Montant / nb de bons
                    ((object[])this.browseSF.donneeTotal.data[this.bHeaderSF6.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseSF.donneeTotal.data[this.bHeaderSF2.Index].Donnees)[0]) /
                         this.browseSF.donneeTotal.data[this.bHeaderSF4.Index].Int64;
                }
                else
                {
                    ((object[])this.browseSF.donneeTotal.data[this.bHeaderSF6.Index].Donnees)[0] = 0m;
                }

                //the clients number
                if (((System.Collections.ArrayList)(browseSF.Items)).Count > 0)
                {
                    // Column 7 comes from row 0, column 0 of browseSF's custom data and must read
                    // back as a whole number through Int64.
                    this.browseSF.donneeTotal.data[this.bHeaderSF7.Index].donnee = this.browseSF.GetCustomData(0, 0);
                }
                else
                {
                    this.browseSF.donneeTotal.data[this.bHeaderSF7.Index].donnee = 0;
                }
                //moyenne BonLg/Client
                if (this.browseSF.donneeTotal.data[this.bHeaderSF7.Index].Int64 != 0)
                {
                    // Column 4 over column 7, computed in decimal.
                    this.browseSF.donneeTotal.data[this.bHeaderSF9.Index].donnee =
                        (decimal)this.browseSF.donneeTotal.data[this.bHeaderSF4.Index].Int64 / this.browseSF.donneeTotal.data[this.bHeaderSF7.Index].Int64;
                }
                else
                {
                    this.browseSF.donneeTotal.data[this.bHeaderSF9.Index].donnee = 0;
                }

                if (this.browseSF.donneeTotal.data[this.bHeaderSF7.Index].Int64 != 0)
                {
                    //Moyenne PV/Clt
                    ((object[])this.browseSF.donneeTotal.data[this.bHeaderSF10.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseSF.donneeTotal.data[this.bHeaderSF2.Index].Donnees)[0]) /
                         this.browseSF.donneeTotal.data[this.bHeaderSF7.Index].Int64;

                }
                else
                {
                    ((object[])this.browseSF.donneeTotal.data[this.bHeaderSF10.Index].Donnees)[0] = 0m;
                }

                // Repaints browseSF after its totals row is updated.
                this.browseSF.Invalidate();
                

            }
        }

        /// <summary>
        /// Same steps and ordering as browseR's handler, applied to browseV and its V headers.
        /// </summary>
        private void browseV_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (browseV.Items.Count > 0)
            {
                // The arrays for columns 6 and 10 are rebuilt on every selection change, so
                // element 0 never keeps a result from an earlier pass.
                this.browseV.donneeTotal.data[this.bHeaderV6.Index].donnee = new object[] { 0m, ((object[])this.browseV.donneeTotal.data[this.bHeaderV2.Index].Donnees)[1] };
                this.browseV.donneeTotal.data[this.bHeaderV10.Index].donnee = new object[] { 0m, ((object[])this.browseV.donneeTotal.data[this.bHeaderV2.Index].Donnees)[1] };

                if (this.browseV.donneeTotal.data[this.bHeaderV4.Index].Int64 != 0)
                {
                    //Moyenne Montant / nb de bons
                    ((object[])this.browseV.donneeTotal.data[this.bHeaderV6.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseV.donneeTotal.data[this.bHeaderV2.Index].Donnees)[0]) /
                         this.browseV.donneeTotal.data[this.bHeaderV4.Index].Int64;
                }
                else
                {
                    ((object[])this.browseV.donneeTotal.data[this.bHeaderV6.Index].Donnees)[0] = 0m;
                }

                //the clients number
                if (((System.Collections.ArrayList)(browseV.Items)).Count > 0)
                {
                    // Column 7 must be set before the divisions that use it as divisor.
                    this.browseV.donneeTotal.data[this.bHeaderV7.Index].donnee = this.browseV.GetCustomData(0, 0);
                }
                else
                {
                    this.browseV.donneeTotal.data[this.bHeaderV7.Index].donnee = 0;
                }
                //moyenne BonLg/Client
                if (this.browseV.donneeTotal.data[this.bHeaderV7.Index].Int64 != 0)
                {
                    // Decimal ratio of column 4 to column 7, for example 9 over 4 gives 2.25.
                    this.browseV.donneeTotal.data[this.bHeaderV9.Index].donnee =
                        (decimal)this.browseV.donneeTotal.data[this.bHeaderV4.Index].Int64 / this.browseV.donneeTotal.data[this.bHeaderV7.Index].Int64;
                }
                else
                {
                    this.browseV.donneeTotal.data[this.bHeaderV9.Index].donnee = 0m;
                }

                if (this.browseV.donneeTotal.data[this.bHeaderV7.Index].Int64 != 0)
                {
                    //Moyenne PV/Clt
                    ((object[])this.browseV.donneeTotal.data[this.bHeaderV10.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseV.donneeTotal.data[this.bHeaderV2.Index].Donnees)[0]) /
                         this.browseV.donneeTotal.data[this.bHeaderV7.Index].Int64;

                }
                else
                {
                    ((object[])this.browseV.donneeTotal.data[this.bHeaderV10.Index].Donnees)[0] = 0m;
                }

                // Repaints browseV so the new averages appear.
                this.browseV.Invalidate();

            }
        }

        /// <summary>
        /// Same steps and ordering as browseR's handler, applied to browseM and its M headers.
        /// </summary>
        private void browseM_SelectedIndexChanged(object sender, EventArgs e)
        {


            if (browseM.Items.Count > 0)
            {
                // Column 2 of browseM's totals must be a two-element object[] whose element 1 is
                // carried into columns 6 and 10.
                this.browseM.donneeTotal.data[this.bHeaderM6.Index].donnee = new object[] { 0m, ((object[])this.browseM.donneeTotal.data[this.bHeaderM2.Index].Donnees)[1] };
                this.browseM.donneeTotal.data[this.bHeaderM10.Index].donnee = new object[] { 0m, ((object[])this.browseM.donneeTotal.data[this.bHeaderM2.Index].Donnees)[1] };

                if (this.browseM.donneeTotal.data[this.bHeaderM4.Index].Int64 != 0)
                {
                    //Moyenne Montant / nb de bons
                    ((object[])this.browseM.donneeTotal.data[this.bHeaderM6.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseM.donneeTotal.data[this.bHeaderM2.Index].Donnees)[0]) /
                         this.browseM.donneeTotal.data[this.bHeaderM4.Index].Int64;
                }
                else
                {
                    ((object[])this.browseM.donneeTotal.data[this.bHeaderM6.Index].Donnees)[0] = 0m;
                }

                //the clients number
                if (((System.Collections.ArrayList)(browseM.Items)).Count > 0)
                {
                    // Column 7 is taken from browseM's custom data at row 0, column 0.
                    this.browseM.donneeTotal.data[this.bHeaderM7.Index].donnee = this.browseM.GetCustomData(0, 0);
                }
                else
                {
                    this.browseM.donneeTotal.data[this.bHeaderM7.Index].donnee = 0;
                }
                //moyenne BonLg/Client
                if (this.browseM.donneeTotal.data[this.bHeaderM7.Index].Int64 != 0)
                {
                    // Decimal division of column 4 by column 7, guarded against a zero divisor.
                    this.browseM.donneeTotal.data[this.bHeaderM9.Index].donnee =
                        (decimal)this.browseM.donneeTotal.data[this.bHeaderM4.Index].Int64 / this.browseM.donneeTotal.data[this.bHeaderM7.Index].Int64;
                }
                else
                {
                    this.browseM.donneeTotal.data[this.bHeaderM9.Index].donnee = 0m;
                }

                if (this.browseM.donneeTotal.data[this.bHeaderM7.Index].Int64 != 0)
                {
                    //Moyenne PV/Clt
                    ((object[])this.browseM.donneeTotal.data[this.bHeaderM10.Index].Donnees)[0] =
                        Convert.ToDecimal(((object[])this.browseM.donneeTotal.data[this.bHeaderM2.Index].Donnees)[0]) /
                         this.browseM.donneeTotal.data[this.bHeaderM7.Index].Int64;

                }
                else
                {
                    ((object[])this.browseM.donneeTotal.data[this.bHeaderM10.Index].Donnees)[0] = 0m;
                }

                // Repaints browseM after the footer values change.
                this.browseM.Invalidate();
            }
        }

        /// <summary>
        /// Calls Lecture on blockDePassage1 first. It then checks the classification parameters,
        /// and either closes the form or adapts the three classification tabs to the configured
        /// levels.
        /// </summary>
        private void AnalyseRFS_Load(object sender, EventArgs e)
        {
            this.blockDePassage1.Lecture();

            // Both locals are captured by the two delegates below. Their starting values, false
            // and null, are what the second delegate sees whenever the first does not assign them.
            bool test = false;
            TemplateObjet.ParamsControl.PClassifications pclassifications = null;
            // SGBDM.Action receives the owning form, a delegate taking a ContexteFrontEnd, a
            // follow-up delegate, null and true. The follow-up reads the locals written by the
            // first delegate, so it relies on running after it.
            SGBDM.Action(this.FindForm(),
              new Action<ContexteFrontEnd>(c =>
                 {
                     test = norteRo.Metier.BaseSetup.MetierClassification.IsValideParametreClassification(c);
                     // Classifications are read only when validation succeeds, so pclassifications
                     // stays null whenever test is false.
                     if (test)
                     {
                         pclassifications = PClassifications.GetParametreClassification(c.UserParams);
                     }
                 }
              ),

              t =>
              {
                  #region Verifier les parametre
                  // When the parameters are invalid, the user is warned and Kill is called.
                  // Execution still reaches the renaming region, which is skipped only because
                  // pclassifications is null in that case.
                  if (!test)
                  {
                      MessageBox.Show(this.FindForm(), LoadPack.Translate("Les paramètres sur la classification sont incorrects, consulter les journaux pour avoir plus d'informations."), LoadPack.Translate("Erreur de paramètres"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                      Kill();
                  }
                  #endregion

                  #region Renommer les libelle
                  if (pclassifications != null)
                  {
                      // i counts how many of the first three classification levels received a tab
                      // name.
                      int i = 0;
                      foreach (TemplateObjet.ParamsControl.PClassification param in pclassifications.ParametreClassification)
                      {
                          // The switch has no default, so a fourth or later entry leaves i at 3
                          // and changes nothing.
                          switch (i)
                          {
                              // Levels map to tabs in enumeration order: first to vRayon, second
                              // to vFamille, third to vSousfamille, each taking the parameter's
                              // Nom as its caption.
                              case 0:
                                  vRayon.Text = param.Nom;
                                  i++;
                                  break;
                              case 1:
                                  vFamille.Text = param.Nom;
                                  i++;
                                  break;
                              case 2:
                                  vSousfamille.Text = param.Nom;
                                  i++;
                                  break;
                          }
                      }

                      // Tabs past the number of configured levels are removed, deepest first. With
                      // two levels i is 2 and only vSousfamille goes; with none, all three tabs
                      // are removed.
                      if (i < 3)
                      {
                          this.vTabControl1.TabPages.Remove(this.vSousfamille);
                      }

                      if (i < 2)
                      {
                          this.vTabControl1.TabPages.Remove(this.vFamille);
                      }

                      if (i < 1)
                      {
                          this.vTabControl1.TabPages.Remove(this.vRayon);
                      }
                  }
                  #endregion

              },
              null,
              true
          );
        }

        #region Designer

        /// <summary>
        /// Releases designer components only on an explicit Dispose, not from a finalizer, then
        /// lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
