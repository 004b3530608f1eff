/*
 * Drives the seal check on the options page. It reacts to messenger messages, runs camera scans of
 * a container and its seals, and records the results as session movements. A NETWORKVERIFICATION
 * message either opens the seal or container scanner or, when no camera is asked for, sends the
 * found and unexpected seal lists to the network API, saves a movement and resets the flow. The
 * scanner callbacks fill the shared SessionUtils lists and advance scanStep; seal scans at step 1
 * are checked against lstSealRest, which only GetSealData fills after a container scan.
 * ValidateSyncUP confirms unexpected seals before going on, and the remaining methods build the
 * container list cell.
 */
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using SealCheck.data;
using SealCheck.Messages;
using SealCheck.Models;
using SealCheck.Services;
using SealCheck.Utils;
using SealCheck.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace SealCheck.Views
{
    public partial class OptionsPage : ContentPage
    {

        public OptionsPage()
        {
            InitializeComponent();

            // The handler returns void, so the async lambda runs as async void: Send returns to
            // its caller at the first await, and the rest of the NETWORKVERIFICATION branch runs
            // later.
            WeakReferenceMessenger.Default.Register<MessageBox>(this, async (recipient, message) =>
            {
                switch (message.TypeMsg)
                {
                    case ConstantsMessages.SEALEDSUCCESSFULLY:
                        // The alert's task is not awaited, so the handler returns while the alert
                        // is still open.
                        DisplayAlert(message.Title, message.ReturnTrxt, "OK");
                        break;
                    case ConstantsMessages.SEALEDSAVED:

                        // The scan-sealed instruction is sent before the payload is read, so it
                        // goes out even if the JSON below fails to deserialize.
                        WeakReferenceMessenger.Default.Send(new InstrucctionsMessage
                        {
                            TypeIns = ConstantsMessages.INSTRUCTIONSOPTIONS,
                            ReturnTrxt = "ScanSealed"
                        });

                        // ReturnTrxt carries the sealed package as JSON; it is kept in pkgSealed
                        // for later use in the session.
                        SealedPkg pkg = JsonConvert.DeserializeObject<SealedPkg>(message.ReturnTrxt);

                        SessionUtils.pkgSealed = pkg;

                        using (var repository = new SessionRepository())
                        {
                            // Local device time, written below in 24-hour yyyy-MM-dd HH:mm:ss
                            // form.
                            DateTime dt = DateTime.Now;

                            // Only the created package's sessions with the sealed package's
                            // notification number are saved together with the new Change movement.
                            var data = SessionUtils.pkgCreated.Session.Where(x => x.NumNotif == pkg.NumNotif).ToList();

                            repository.SaveSessions(new Session
                            {
                                IdMov = pkg.IdMov,
                                NumNotif = pkg.NumNotif,
                                Fecha = dt.ToString("yyyy-MM-dd HH:mm:ss"),
                                Usuario = SessionUtils.sv.Usuario,
                                Movimiento = MovementSave.Change
                            }, data);

                        }
                        break;
                    case ConstantsMessages.NETWORKVERIFICATION:

                        // The payload says whether to open the camera and, if so, whether to scan
                        // seals or a container.
                        CameraOptions cf = JsonConvert.DeserializeObject<CameraOptions>(message.ReturnTrxt);

                        if (cf.openCamera)
                        {
                            if (cf.seal)
                            {
                                OpenScanSeal();
                            }
                            else
                            {
                                OpenScanContainer();
                            }
                        }
                        else
                        {
                            // One task per list: index 0 sends the found seals, index 1 the
                            // unexpected ones, and tasks keeps that order.
                            List<Task<string?>> tasks = new List<Task<string?>>();
                            List<List<string>?> datas = new List<List<string>?>();

                            Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.ShowLoading());

                            // The lists are added by reference, so the count read further down is
                            // taken before the Clear calls empty them.
                            datas.Add(SessionUtils.lstFoundCont);
                            datas.Add(SessionUtils.lstUFound);

                            datas.ForEach((d) => tasks.Add(NetWorkApi.sendSealContainer(d)));
                            // Both sends run at once and WhenAll waits for both, so reading Result
                            // below does not block; if a task faults, WhenAll rethrows here and
                            // the reset and HideLoading below do not run.
                            await Task.WhenAll(tasks);

                            List<string?> msgErr = new List<string?>();

                            foreach (var t in tasks)
                            {
                                string? dataResp = t.Result;

                                // Null responses are skipped and each other response text is shown
                                // as-is, one per line; if only the unexpected-seal send returns a
                                // body, the message box shows just that line.
                                if (dataResp != null)
                                {
                                    IDResponse? rpObj = JsonConvert.DeserializeObject<IDResponse>(dataResp);
                                    Console.WriteLine(dataResp);
                                    msgErr.Add(dataResp);
                                }
                            }

                            using (var repository = new SessionRepository())
                            {

                                // A movement is saved only when at least one seal was found; fnd
                                // is 0 for a null or empty list.
                                int fnd = datas[0]?.Count ?? 0;

                                if (fnd > 0)
                                {

                                    DateTime dt = DateTime.Now;
                                    // The sessions saved with it are those with the checked
                                    // container's notification number, as the new movement has.
                                    var data = SessionUtils.pkgCreated.Session.Where(x => x.NumNotif == SessionUtils.sealCont?.NumNotif).ToList();

                                    // Movimiento is Found when the found count equals the count
                                    // loaded for the container, otherwise PartialFound: with 3
                                    // loaded seals and 2 found, it is PartialFound.
                                    repository.SaveSessions(new Session
                                    {
                                        IdMov = SessionUtils.sealCont?.IdMov,
                                        NumNotif = SessionUtils.sealCont?.NumNotif,
                                        Fecha = dt.ToString("yyyy-MM-dd HH:mm:ss"),
                                        Usuario = SessionUtils.sv.Usuario,
                                        Movimiento = datas[0]?.Count == loadedSealCount ? MovementSave.Found : MovementSave.PartialFound,
                                        Referencia = ConstantsApp.REFERENCIA_SELLO_CONT
                                    }, data);

                                }
                            }

                            // Clearing the shared lists and resetting the fields below returns the
                            // flow to its start, so the next scan begins at step 0 with no
                            // leftover codes.
                            SessionUtils.lstFoundCont.Clear();
                            SessionUtils.lstUFound.Clear();
                            SessionUtils.lstSealRest.Clear();
                            SessionUtils.lstFoundHis.Clear();

                            foundSealCount = 0;
                            loadedSealCount = 0;
                            flowType = 0;
                            container = null;
                            scanStep = 0;

                            // Loading is shown and hidden, and the scanner shown its first
                            // instruction, through the main thread because this handler resumes
                            // after an await and may not be on the UI thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                scanPage.GoToFirstStep();
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.ShowMessageBox(String.Join("\n", msgErr));
                            });

                        }

                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Each read of the property makes a new template, and every cell it creates is built by
        /// CreateContainerCell.
        /// </summary>
        private DataTemplate ContainerTemplate => new DataTemplate(CreateContainerCell);

        private object CreateContainerCell()
        {
            // Four auto-height rows in one column, filled in order 0 to 3 by the AddItemRow calls
            // below.
            var grid = new Grid
            {
                Padding = new Thickness(1),
                RowSpacing = 0
            };

            for (int i = 0; i < 4; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var lblContenedor = CreateItemLabel("ContainerNumber", 20);
            var imgEstatus = new Image { Aspect = Aspect.AspectFill, Margin = new Thickness(0) };
            // The status icon is bound to the item's IconoEnviado.
            imgEstatus.SetBinding(Image.SourceProperty, "IconoEnviado");

            // Rows 0 and 1 hold a themed icon, a bound label and a second icon frame; rows 2 and 3
            // have only the icon and label.
            AddItemRow(grid, 0,
                CreateIconFrame(CreateThemedImage("ic_contenedor.png", "ic_contenedorD.png"), Color.White, Color.Black, 35),
                lblContenedor,
                CreateIconFrame(imgEstatus, Color.White, Color.Black, 35));

            var lblCodigo = CreateItemLabel("PrimaryNumber", 20);
            var imgFoto = new Image { Aspect = Aspect.AspectFill, Margin = new Thickness(0) };
            imgFoto.SetBinding(Image.SourceProperty, "FotoSello");
            // A double tap on the seal photo opens it in the photo viewer.
            var tapFoto = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapFoto.Tapped += TapGestureRecognizer_Tapped;
            imgFoto.GestureRecognizers.Add(tapFoto);

            AddItemRow(grid, 1,
                CreateIconFrame(CreateThemedImage("ic_barcode.png", "ic_barcodeD.png"), Color.White, Color.Black, 35),
                lblCodigo,
                CreateIconFrame(imgFoto, Color.White, Color.Black, 35));

            // The location label requests a height of 50, against 20 for the other labels.
            var lblUbicacion = CreateItemLabel("DescLocation", 50);

            AddItemRow(grid, 2,
                CreateIconFrame(CreateThemedImage("ic_Map.png", "ic_map_D.png"), Color.Black, Color.White, 30),
                lblUbicacion);

            var lblFechaCaptura = CreateItemLabel("Fecha", 20);

            AddItemRow(grid, 3,
                CreateIconFrame(CreateThemedImage("ic_history.png", "ic_historyD.png"), Color.White, Color.Black, 35),
                lblFechaCaptura);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// The views are laid out horizontally in the given order inside a stack bound to the
        /// item's IsVisible; all four rows bind that same property, so they show or hide together.
        /// </summary>
        private static void AddItemRow(Grid grid, int row, params View[] views)
        {
            var content = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var view in views)
            {
                content.Children.Add(view);
            }

            var rowLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            rowLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            rowLayout.Children.Add(content);

            // Rows are placed from 0 to 3, one for each of the four rows that are defined.
            Grid.SetRow(rowLayout, row);
            grid.Children.Add(rowLayout);
        }

        /// <summary>
        /// Every frame is 35 wide; the height varies (30 for the map icon, 35 otherwise) and the
        /// background follows the app theme, light colour first, dark second.
        /// </summary>
        private static Frame CreateIconFrame(View content, Color light, Color dark, double height)
        {
            var frame = new Frame
            {
                CornerRadius = 0,
                HeightRequest = height,
                WidthRequest = 35,
                Padding = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(7, 7, 0, 7),
                Content = content
            };
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, light, dark);
            return frame;
        }

        /// <summary>
        /// The file names convert implicitly to ImageSource, and the source switches between them
        /// with the app theme.
        /// </summary>
        private static Image CreateThemedImage(string light, string dark)
        {
            var image = new Image { Aspect = Aspect.AspectFill, Margin = new Thickness(0) };
            image.SetOnAppTheme<ImageSource>(Image.SourceProperty, light, dark);
            return image;
        }

        /// <summary>
        /// Font size is 16 on iOS and 15 elsewhere; text is bound to the given item property and is
        /// black in the light theme, white in the dark one.
        /// </summary>
        private static Label CreateItemLabel(string path, double height)
        {
            var label = new Label
            {
                WidthRequest = 250,
                HeightRequest = height,
                FontSize = Device.RuntimePlatform == Device.iOS ? 16 : 15,
                FontFamily = "Montserrat_Medium",
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            label.SetBinding(Label.TextProperty, path);
            label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            return label;
        }

        /// <summary>
        /// Replaces the shared scanner's result callback and shows it modally; scanStep is not
        /// reset here, so after a container scan has set it to 1 every seal code goes through the
        /// checked branch.
        /// </summary>
        private void OpenScanSeal()
        {

            scanPage.OnFindResult = (result) =>
            {
                // A null result is ignored and the scanner is not resumed.
                if (result == null)
                {
                    return;
                }

                switch(scanStep)
                {
                    case 0:

                        // At step 0 the first code counts as found without being checked against
                        // lstSealRest, and the scanner then shows its next instruction.
                        SessionUtils.lstFoundCont.Add(result.Text);
                        ResumeScanning();
                        scanPage.GoToNextStep();
                        scanStep = 1;

                        break;
                    case 1:


                        // Later scans count as found only if they are among the expected seals in
                        // lstSealRest and not found yet; anything else, duplicates included, goes to
                        // the unexpected list.
                        if ( SessionUtils.lstSealRest.Contains(result.Text) && !SessionUtils.lstFoundCont.Contains(result.Text) )
                        {
                            SessionUtils.lstFoundCont.Add(result.Text);
                        }
                        else
                        {
                            SessionUtils.lstUFound.Add(result.Text);
                        }

                        // Scanning resumes after each code so several seals can be read while the
                        // scanner stays open; the step stays at 1.
                        ResumeScanning();
                        
                        break;
                    default:
                        break;
                }

                

            };

            // The same ScanPage instance is reused on every open, and the push is not awaited.
            Navigation.PushModalAsync(scanPage);

        }

        private void OpenScanContainer()
        {
            // Only step 0 is handled; once a container is found the step becomes 1, and later
            // results fall into default and are ignored without resuming the scanner.
            scanPage.OnFindResult = (result) =>
            {
                if (result == null)
                {
                    return;
                }

                switch (scanStep)
                {
                    case 0:

                        //obtener data del contenedor

                        var container = SessionUtils.pkgCreated.Container.Find(x => x.ContainerNumber == result.Text);

                        // An unknown container number resumes the scanner and leaves the step at
                        // 0, waiting for another code.
                        if (container == null)
                        {
                            ResumeScanning();
                            return;
                        }

                        // QtyFound carries the container's expected seal count as a string, which
                        // GetSealData turns back into a number: 4 entries in DetSeal give "4" and
                        // then loadedSealCount 4. IdMov and NumNotif come from sealCont, not from
                        // the scanned container.
                        SealedContainer sr = new SealedContainer
                        {
                            IdMov = SessionUtils.sealCont?.IdMov,
                            QtyFound = Convert.ToString(container.DetSeal.Count),
                            PrimaryNumber = container.PrimaryNumber,
                            NumNotif = SessionUtils.sealCont?.NumNotif,
                            Container= container.ContainerNumber
                        };

                        // The flag is set on the container object found in the created package,
                        // which the session keeps.
                        container.Visited = true;

                        // The local variable shadows the field, and the field must be set before
                        // GetSealData because that method reads it.
                        this.container = container;

                        GetSealData(sr);

                        scanPage.GoToNextStep();

                        scanStep = 1;

                        break;
                    default:
                        break;
                }



            };

            Navigation.PushModalAsync(scanPage);
        }

        /// <summary>
        /// Acts only when unexpected seals exist: it asks whether to print them to the container
        /// and then either lets the listeners send or opens the seal scanner. With none, it
        /// navigates to JUNTAS when tractoFlow is set.
        /// </summary>
        public void ValidateSyncUP(SealedContainer? sc)
        {

            int dataCount = SessionUtils.lstUFound.Count;
            if (dataCount > 0)
            {

                var idContainer = sc?.Container;
                var idSends = String.Join(",", SessionUtils.lstUFound);
                // First throws if no container in the created package has this number, so sc must
                // name a container loaded in it.
                var contName = SessionUtils.pkgCreated.Container.Where(x => x.ContainerNumber == idContainer).First().PrimaryNumber;

                UserDialogs.Instance.Confirm(
               new ConfirmConfig
               {
                   Message = $"¿Desea imprimir el/los siguiente(s) sello(s):\n{idSends}\nal contenedor:\n{idContainer}\n{contName}?",
                   CancelText = "No",
                   OkText = "Sí",
                   OnAction = (isOk) =>
                   {
                       if (isOk)
                       {

                           CameraOptions co = new CameraOptions();

                           // The stored preference, VALOR_BASEAPI when unset, decides the path:
                           // with VALOR_FULLAPI no camera opens; otherwise openCamera is true and
                           // the local call below opens the seal scanner whatever the seal flag
                           // says.
                           if (Preferences.Get(ConstantsApp.API_VERIFY_NETWORK, ConstantsApp.VALOR_BASEAPI) == ConstantsApp.VALOR_FULLAPI)
                           {
                               // Caso que si este conectado a red

                               co.openCamera = false;

                           }
                           else
                           {
                               // Caso contrario que no haya

                               co.openCamera = true;
                               co.seal = false;
                           }

   
                           //Nos desplazamos a la otra pagina --- listview -- Opciones externas

                           WeakReferenceMessenger.Default.Send(new InstrucctionsMessage
                           {
                               TypeIns = ConstantsMessages.INSTRUCTIONSITEMS,
                               ReturnTrxt = JsonConvert.SerializeObject(co)
                           });

                           if (co.openCamera)
                           {
                               OpenScanSeal();
                           }


                       }
                   }
               });

            }
            else
            {
                if (tractoFlow)
                {
                    // The navigation message is posted to the main thread.
                    Device.BeginInvokeOnMainThread(() => WeakReferenceMessenger.Default.Send(new NavigateMessage { Page = ConstantPages.JUNTAS }));
                }
            }
        }

        // The seal check's scanner and where its flow stands.
        private readonly ScanPage scanPage = new ScanPage();
        /// <summary>
        /// 0 until the first code of a scan is accepted, then 1; it returns to 0 only in the reset
        /// after the seal lists are sent.
        /// </summary>
        private int scanStep;
        private bool tractoFlow;
        /// <summary>
        /// The container last matched by the container scan; GetSealData reads its seals, and the
        /// reset sets it back to null.
        /// </summary>
        private PkgContainer container;
        private int flowType;
        private int foundSealCount;
        /// <summary>
        /// Expected seal count of the scanned container, compared with the found count to choose
        /// Found or PartialFound.
        /// </summary>
        private int loadedSealCount;

        private void ResumeScanning()
        {
            scanPage.Resume();
        }

        /// <summary>
        /// Readies the seal scan for the container kept on the page: its expected seals and their count.
        /// </summary>
        private void GetSealData(SealedContainer sr)
        {
            // Cleared first so the seals of an earlier container do not remain among the expected
            // ones.
            SessionUtils.lstSealRest.Clear();
            SessionUtils.lstSealRest.AddRange(container.DetSeal);
            // QtyFound is the string built from DetSeal.Count in OpenScanContainer, so this equals
            // the number of seals just added.
            loadedSealCount = Convert.ToInt32(sr.QtyFound);
        }
    }
}
