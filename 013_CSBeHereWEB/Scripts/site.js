// The pages' glue: elements with data-url load that partial; forms with data-target post over AJAX
// and show the answer there; a JSON answer {status, message} is shown in the dialog; checkboxes with
// data-toggle-url send their state; buttons with data-close close the dialog; buttons with data-post
// post their URL, and a confirm-… button of the answered message box posts it again confirmed;
// inputs with data-reload reload the listed containers with their value.
(function () {
    function request(url, options) {
        options = options || {};
        options.credentials = 'same-origin';
        options.headers = { 'X-Requested-With': 'XMLHttpRequest' };
        return fetch(url, options).then(function (response) {
            var json = (response.headers.get('Content-Type') || '').indexOf('json') >= 0;
            return (json ? response.json() : response.text()).then(function (body) {
                return { status: response.status, json: json, body: body };
            });
        });
    }

    function show(target, answer) {
        var dialog = document.getElementById('dialog');
        if (answer.json) {
            dialog.textContent = typeof answer.body === 'string' ? answer.body : answer.body.message;
            document.querySelectorAll('[data-url]').forEach(load);
        } else if (answer.status === 202 || !target || target === dialog) {
            dialog.innerHTML = answer.body;
            init(dialog);
        } else {
            target.innerHTML = answer.body;
            init(target);
        }
    }

    function load(element) {
        request(element.getAttribute('data-url')).then(function (answer) { show(element, answer); });
    }

    function init(root) {
        root.querySelectorAll('[data-url]').forEach(load);
        root.querySelectorAll('form[data-target]').forEach(function (form) {
            form.addEventListener('submit', function (e) {
                e.preventDefault();
                request(form.action, { method: 'POST', body: new URLSearchParams(new FormData(form)) })
                    .then(function (answer) { show(document.getElementById(form.getAttribute('data-target')), answer); });
            });
        });
        root.querySelectorAll('[data-reload]').forEach(function (input) {
            input.addEventListener('change', function () {
                input.getAttribute('data-reload').split(' ').forEach(function (id) {
                    var element = document.getElementById(id);
                    var url = new URL(element.getAttribute('data-url'), location.href);
                    url.searchParams.set(input.name, input.value);
                    element.setAttribute('data-url', url.pathname + url.search);
                    if (element.tagName === 'A') element.href = url.pathname + url.search; else load(element);
                });
            });
        });
        root.querySelectorAll('[data-toggle-url]').forEach(function (box) {
            box.addEventListener('change', function () {
                request(box.getAttribute('data-toggle-url') + '?enable=' + box.checked, { method: 'POST' })
                    .then(function (answer) { show(null, answer); });
            });
        });
    }

    var posted;
    function post(url) {
        posted = url;
        request(url, { method: 'POST' }).then(function (answer) { show(null, answer); });
    }

    document.addEventListener('click', function (e) {
        if (e.target.hasAttribute('data-close'))
            document.getElementById('dialog').innerHTML = '';
        else if (e.target.hasAttribute('data-post'))
            post(e.target.getAttribute('data-post'));
        else if (e.target.id.indexOf('confirm-') === 0 && posted)
            post(posted.replace('messageBoxShowen=False', 'messageBoxShowen=True'));
    });
    document.addEventListener('DOMContentLoaded', function () { init(document); });
    window.site = { request: request, show: show, load: load };
})();

// The person filter (Shared/PersonGroupByTree) inside a form with data-rerender: a group's checkbox
// sets its people, a quick period fills the range, and any change redraws the filter from that URL.
(function () {
    document.addEventListener('change', function (e) {
        var form = e.target.closest('form[data-rerender]');
        if (!form)
            return;
        if (e.target.type === 'checkbox' && !e.target.name) {
            e.target.closest('li').querySelectorAll('input[type=checkbox]').forEach(function (box) { box.checked = e.target.checked; });
        }
        if (e.target.hasAttribute('data-period')) {
            if (!e.target.value)
                return;
            form.elements.selectDate.value = e.target.value.split(';').map(function (date) {
                var p = date.split('/');
                return p[0] + '.' + ('0' + p[1]).slice(-2) + '.' + p[2];
            }).join(' - ');
        }
        site.request(form.getAttribute('data-rerender'), { method: 'POST', body: new URLSearchParams(new FormData(form)) })
            .then(function (answer) {
                var filter = form.querySelector('[data-filter]') || form;
                filter.innerHTML = answer.body;
                filter.querySelectorAll('[data-indeterminate]').forEach(function (box) { box.indeterminate = true; });
                if (form.hasAttribute('data-reload'))
                    site.load(document.getElementById(form.getAttribute('data-reload')));
            });
    });
})();

// A dialog's confirming button (MessageBox's action id) sends again the form whose data-confirm
// names it, with its data-confirmed field true (to data-confirm-action, if given); a button with
// data-url-click calls that URL.
(function () {
    document.addEventListener('click', function (e) {
        if (e.target.hasAttribute('data-url-click')) {
            site.request(e.target.getAttribute('data-url-click')).then(function (answer) { site.show(null, answer); });
            return;
        }
        var form = e.target.id && document.querySelector('form[data-confirm="' + e.target.id + '"]');
        if (!form)
            return;
        var confirmed = form.querySelector('[data-confirmed]');
        var action = form.getAttribute('action');
        if (confirmed)
            confirmed.value = 'true';
        if (form.hasAttribute('data-confirm-action'))
            form.setAttribute('action', form.getAttribute('data-confirm-action'));
        document.getElementById('dialog').innerHTML = '';
        form.requestSubmit();
        if (confirmed)
            confirmed.value = 'false';
        form.setAttribute('action', action);
    });
})();
